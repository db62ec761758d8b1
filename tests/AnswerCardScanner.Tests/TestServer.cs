/*
 * Provides one ScanServer for the whole test run on a fixed port, started on first use, with the
 * user, token and new temporary folders the tests expect.
 */
using System;
using System.IO;

namespace AnswerCardScanner.Tests
{
    /// <summary>
    /// The stand-in scan service on the port App.config names, started once for the whole run.
    /// </summary>
    public static class TestServer
    {
        public const int Port = 18080;
        public const string User = "teacher1";
        public const string Token = "token-1";

        /// <summary>
        /// Lazy builds and starts the server once, on the first read of Instance, even when several
        /// threads read it.
        /// </summary>
        private static readonly Lazy<ScanServer.ScanServer> server = new Lazy<ScanServer.ScanServer>(() =>
        {
            var s = new ScanServer.ScanServer(Port)
            {
                User = User,
                Token = Token,
                StorageFolder = NewFolder("storage"),
                UpdateFolder = NewFolder("update"),
            };
            s.Start();
            return s;
        });

        public static ScanServer.ScanServer Instance
        {
            get { return server.Value; }
        }

        /// <summary>
        /// A GUID suffix gives each caller an empty folder of its own under the temp directory.
        /// </summary>
        public static string NewFolder(string name)
        {
            var path = Path.Combine(Path.GetTempPath(), "acs-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
