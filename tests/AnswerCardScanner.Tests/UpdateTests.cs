/*
 * Checks the updater against the shared test server: UpdateService asks it for a newer version,
 * Downloader tasks under TransportManager fetch a package into a file and resume a partial one,
 * and UpdateWindowViewModel tidies the task list and unpacks zip packages. Package writes the
 * files the server offers into its update folder; Download starts a task and blocks until it
 * completes or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AnswerCardScanner.Update.Download;
using AnswerCardScanner.Update.Download.Download;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace AnswerCardScanner.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Supplies the user id, software type, version-check address on the test server and
        /// platform code that the update service reads.
        /// </summary>
        private class UpdateApp : IUpdateApp
        {
            public string UserId { get { return "u1"; } }
            public UpdateCfg UpdateCfg { get; } = new UpdateCfg { SoftType = "1", NewVersionUrl = "http://127.0.0.1:18080/api/checkNewVersion" };
            public string PlatformCode { get { return "p"; } }
        }

        private class UpdateWin : IUpdateWin
        {
            public void Close() { }
            public void Hide() { }
        }

        /// <summary>
        /// Builds a zip in memory whose entries each hold "content of " plus the entry name; the
        /// ZipOutputStream is disposed before ToArray so that the archive's closing records are
        /// written.
        /// </summary>
        private static byte[] Zip(params string[] names)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(memory))
                {
                    foreach (var name in names)
                    {
                        zip.PutNextEntry(new ZipEntry(name));
                        var bytes = System.Text.Encoding.UTF8.GetBytes("content of " + name);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Writes size random bytes seeded by size, so a package of a given size always has the
        /// same content, and names the file after the version.
        /// </summary>
        private static string Package(string version, int size)
        {
            var path = Path.Combine(TestServer.Instance.UpdateFolder, version + ".zip");
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void ANewerVersionIsOfferedAndAnUpToDateOneIsNot()
        {
            Package("1.2.0.0", 2048);
            UpdateService.RegisterApp(new UpdateApp());
            UpdateService.CleanVersion();

            var offered = UpdateService.GetNewVersion();

            Assert.Equal("1.2.0.0", offered.versionCode);
            // fileSize is the package length in bytes as text, and the package address ends with
            // the download path for that file.
            Assert.Equal("2048", offered.fileSize);
            Assert.EndsWith("/download/1.2.0.0.zip", offered.upgradePackage);
            Assert.Null(UpdateManager.GetNewVersion("u1", "1", "9.0.0.0", "p"));
        }

        private static Downloader Download(string url, string savePath, string id, List<double> progress)
        {
            var task = (Downloader)new DownloadInfo().Create(url, Path.GetFileName(savePath), savePath, id, "u1").CreateTask();
            var done = new ManualResetEventSlim();
            task.ProgressChanged += (t, p) => progress.Add(p);
            task.Completed += t => done.Set();
            // An Error state also releases the wait, so a failed download shows up as a wrong
            // state or wrong content rather than a 20-second timeout.
            task.StateChanged += (t, s) => { if (s == TaskState.Error) done.Set(); };
            TransportManager<Downloader, DownloadManager>.Instance.Add(task, true);
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            return task;
        }

        [Fact]
        public void ADownloadWritesThePackageAndResumesAPartialFile()
        {
            var package = Package("0.9.0.1", 100000);
            var url = "http://127.0.0.1:18080/download/0.9.0.1.zip";
            var folder = TestServer.NewFolder("down");
            var progress = new List<double>();

            var whole = Download(url, Path.Combine(folder, "a.zip"), "a", progress);

            Assert.Equal(TaskState.Ended, whole.State);
            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(Path.Combine(folder, "a.zip")));
            Assert.Equal(100.0, progress.Last(), 3);

            var partial = Path.Combine(folder, "b.zip");
            // Leaving the first 60000 of 100000 bytes in place makes the first reported progress
            // exceed 60%, so the download resumes from the file's length instead of starting over.
            File.WriteAllBytes(partial, File.ReadAllBytes(package).Take(60000).ToArray());
            progress.Clear();
            Download(url, partial, "b", progress);

            Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(partial));
            Assert.True(progress.First() > 60.0);
        }

        [Fact]
        public void TheUpdateWindowClearsEndedTasksAndReplacesAnUnfinishedOne()
        {
            UpdateService.RegisterApp(new UpdateApp());
            Package("1.2.0.0", 2048);
            UpdateService.CleanVersion();
            var version = UpdateService.GetNewVersion();
            var manager = TransportManager<Downloader, DownloadManager>.Instance;
            Package("0.9.0.2", 10);
            var ended = Download("http://127.0.0.1:18080/download/0.9.0.2.zip", Path.Combine(TestServer.NewFolder("down"), "c.zip"), "ended", new List<double>());
            // Its id is the user id, an underscore and the offered version's id, which is the id
            // the view model looks for.
            var unfinished = manager.Add((Downloader)new DownloadInfo().Create("http://127.0.0.1:1/x", "x", "x", "u1_" + version.id, "u1").CreateTask(), false);

            // Building the view model removes the ended task and puts a new task in place of the
            // unfinished one with that id.
            new UpdateWindowViewModel(new UpdateWin(), version);

            Assert.DoesNotContain(ended, manager.TaskList);
            Assert.NotSame(unfinished, manager.TaskList.Single(t => t.Id == "u1_" + version.id));
        }

        [Fact]
        public void UnZipUnpacksAPackageAndRefusesAnEntryOutsideTheTarget()
        {
            UpdateService.RegisterApp(new UpdateApp());
            Package("1.2.0.0", 2048);
            UpdateService.CleanVersion();
            var model = new UpdateWindowViewModel(new UpdateWin(), UpdateService.GetNewVersion());
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "download", "Zip", "u1"));
            // UnZip moves the package to BaseDirectory + "download\Zip"; in xunit's AppDomain under
            // Mono BaseDirectory has no trailing separator, so that folder lies beside the output.
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "download/Zip");
            var folder = TestServer.NewFolder("zip");
            var good = Path.Combine(folder, "good.zip");
            File.WriteAllBytes(good, Zip("AnswerCardScannerPro.exe", "Image/error.png"));
            var target = Path.Combine(folder, "update");

            Assert.True(model.UnZip(good, target));
            Assert.Equal("content of Image/error.png", File.ReadAllText(Path.Combine(target, "Image", "error.png")));
            // GetFileInfoList returns paths relative to the target, using the platform's
            // separator.
            Assert.Equal(new[] { "AnswerCardScannerPro.exe", Path.Combine("Image", "error.png") }, model.GetFileInfoList(target).OrderBy(x => x));

            var evil = Path.Combine(folder, "evil.zip");
            File.WriteAllBytes(evil, Zip("../evil.txt"));
            // An entry whose path climbs out of the target makes UnZip return false, and no file
            // appears beside the target.
            Assert.False(model.UnZip(evil, target));
            Assert.False(File.Exists(Path.Combine(folder, "evil.txt")));
        }
    }
}
