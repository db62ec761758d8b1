/*
 * Checks the file logger, the error-report poster and the live log window. Log writes each level
 * into its own folder under Log in the base directory; LogManager.HttpPost sends JSON to the test
 * server's error-report address and fills in the org id; LoggingForm shows entries in a
 * RichTextBox on a UI thread that the test starts, polls through Invoke and shuts down.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Quanevel.Common.Utility.Logger;
using Xunit;

namespace AnswerCardScanner.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Joins the text of every file in one level's folder; FileShare.ReadWrite lets the files
        /// be read while the logger still holds them open for writing.
        /// </summary>
        private static string LogText(string folder)
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", folder);
            return string.Concat(Directory.GetFiles(dir).Select(f =>
            {
                using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var r = new StreamReader(s))
                {
                    return r.ReadToEnd();
                }
            }));
        }

        [Fact]
        public void EachLevelIsWrittenToItsOwnFolder()
        {
            var id = Guid.NewGuid().ToString("N");
            Log.Info("info " + id);
            Log.Error("error " + id);
            Log.Debug("debug " + id);
            Log.Warn("warn " + id);

            Assert.Contains("info " + id, LogText("LogInfo"));
            Assert.Contains("error " + id, LogText("LogError"));
            Assert.Contains("debug " + id, LogText("LogDebug"));
            Assert.Contains("warn " + id, LogText("LogWarning"));
            Assert.DoesNotContain("info " + id, LogText("LogError"));
        }

        [Fact]
        public void HttpPostAddsTheOrgIdOnlyToAnObjectThatLacksIt()
        {
            // Reading Instance starts the shared server, so the posts have something to answer
            // them.
            var server = TestServer.Instance;
            var url = NewUtils.ErrorInfoUpload;
            NewUtils.UserOrgid = "org-7";
            try
            {
                var reply = JObject.Parse(LogManager.HttpPost(url, "{\"a\":1}"));
                Assert.Equal("000000", (string)reply["retCode"]);
                LogManager.HttpPost(url, "[{\"a\":2}]");
                LogManager.HttpPost(url, "{\"a\":3,\"orgId\":\"mine\"}");
            }
            finally
            {
                // UserOrgid is static, so it is reset even on failure to keep later posts from
                // carrying it.
                NewUtils.UserOrgid = null;
            }
            LogManager.HttpPost(url, "{\"a\":4}");

            var kept = server.ErrorReports.ToList();
            // Only the object without orgId gains the set org id; the array is kept as an array,
            // an object with its own orgId keeps it, and after the reset nothing is added.
            Assert.Equal("org-7", (string)kept.Single(r => r.Type == JTokenType.Object && (int)r["a"] == 1)["orgId"]);
            Assert.Equal(JTokenType.Array, kept.Single(r => r.Type == JTokenType.Array && (int)r[0]["a"] == 2).Type);
            Assert.Equal("mine", (string)kept.Single(r => r.Type == JTokenType.Object && (int)r["a"] == 3)["orgId"]);
            Assert.Null(kept.Single(r => r.Type == JTokenType.Object && (int)r["a"] == 4)["orgId"]);
        }

        [Fact]
        public void LoggingFormShowsNewEntriesColouredByLogger()
        {
            // A form that is created but never shown must not stop entries reaching the log file.
            using (new LoggingForm())
            {
                var early = "before shown " + Guid.NewGuid().ToString("N");
                Log.Info(early);
                Assert.Contains(early, LogText("LogInfo"));
            }

            LoggingForm form = null;
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                form = new LoggingForm();
                form.Shown += (s, e) => ready.Set();
                Application.Run(form);
            }) { IsBackground = true };
            // WinForms needs an STA thread running its own message loop; the background flag keeps
            // a stuck loop from holding the test process open.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ready.Wait(TimeSpan.FromSeconds(20)));

            var id = Guid.NewGuid().ToString("N");
            Log.Warn("warn " + id);
            Log.Error("error " + id);

            var box = (RichTextBox)form.Controls.Find("rtbMsg", false).Single();
            string text = null;
            Color warnColour = Color.Empty, errorColour = Color.Empty;
            // Polls up to 100 times at 100 ms, about ten seconds, until the error entry shows; the
            // box is read inside Invoke because only the UI thread may touch it.
            for (var i = 0; i < 100 && (text == null || !text.Contains("error " + id)); i++)
            {
                Thread.Sleep(100);
                form.Invoke(new Action(() =>
                {
                    text = box.Text;
                    var at = text.IndexOf("warn " + id);
                    if (at >= 0 && text.Contains("error " + id))
                    {
                        // Selecting 4 and 5 characters covers the words warn and error, whose
                        // SelectionColor is the colour given to that entry.
                        box.Select(at, 4);
                        warnColour = box.SelectionColor;
                        box.Select(text.IndexOf("error " + id), 5);
                        errorColour = box.SelectionColor;
                    }
                }));
            }
            Assert.Contains("[logwarning]:warn " + id, text);
            // Colours are compared by ToArgb, since Color equality also compares names and
            // Color.Olive would not equal an unnamed colour with the same value.
            Assert.Equal(Color.Olive.ToArgb(), warnColour.ToArgb());
            Assert.Equal(Color.Red.ToArgb(), errorColour.ToArgb());

            // Application.Exit is queued onto the UI thread; Application.Run then returns, the
            // thread ends and the form is disposed.
            form.BeginInvoke(new Action(Application.Exit));
            Assert.True(ui.Join(TimeSpan.FromSeconds(20)));
            Assert.True(form.IsDisposed);
        }
    }
}
