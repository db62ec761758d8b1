/*
 * Checks the calls to the scan service through QuanonexServices and the WebSocket server from
 * WebSocketServerFactory. The report tests post through QuanonexServices and then look up the JSON
 * that the shared TestServer recorded, by each test's fresh student key. The WebSocket test starts
 * the server on a list of ports, talks to it with a WebSocketSharp client, broadcasts a message,
 * then checks how InitKeyStore treats a certificate package and its MD5.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using AnswerCardScannerPro.Models;
using AnswerCardScannerPro.RequestHandles;
using AnswerCardScannerPro.Service;
using AnswerCardScannerWebSocket;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AnswerCardScanner.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Each student carries an access key, a secret and one page whose PicPath is the given
        /// value, so tests can check what the posted report leaves out or changes.
        /// </summary>
        private static Student NewStudent(string picPath)
        {
            return new Student
            {
                StudentKey = Guid.NewGuid().ToString(),
                ScanOrder = "3",
                OssInfoModel = new OssInfo { AccessKey = "AK1", Secret = "S1", Bucket = "bucket-o1", Platform = "6" },
                PageList = new List<PaperStu> { new PaperStu { Page = 1, PicName = "S3_1.jpg", PicPath = picPath } }
            };
        }

        /// <summary>
        /// Single throws unless exactly one recorded report has the key, so each student may be
        /// posted to a given list only once.
        /// </summary>
        private static JObject Kept(List<JToken> reports, string studentKey)
        {
            lock (reports)
            {
                return (JObject)reports.Single(r => (string)r["StudentKey"] == studentKey);
            }
        }

        [Fact]
        public void ScanAndUploadReportsArePostedWithoutTheKeys()
        {
            var server = TestServer.Instance;
            var scanned = NewStudent(null);
            var uploaded = NewStudent("pictures/101_7/2026_12_14/B/S3_1.jpg");
            var prefixed = NewStudent("bucket-o1/pictures/S3_1.jpg");

            Assert.True(QuanonexServices.SaveScanComlete(scanned));
            Assert.True(QuanonexServices.SaveUploadComlete(uploaded));
            Assert.True(QuanonexServices.SaveUploadComlete(prefixed));

            var scanReport = Kept(server.ScanReports, scanned.StudentKey);
            // The posted JSON has no AccessKey or Secret but keeps the bucket, while the caller's
            // own OssInfoModel still holds its AccessKey afterwards.
            Assert.Null(scanReport["OssInfoModel"]["AccessKey"]);
            Assert.Null(scanReport["OssInfoModel"]["Secret"]);
            Assert.Equal("bucket-o1", (string)scanReport["OssInfoModel"]["Bucket"]);
            Assert.Equal("AK1", scanned.OssInfoModel.AccessKey);
            var uploadReport = Kept(server.UploadReports, uploaded.StudentKey);
            // An upload report prefixes PicPath with the bucket and a slash, unless the path
            // already starts with the bucket, as prefixed shows.
            Assert.Equal("bucket-o1/pictures/101_7/2026_12_14/B/S3_1.jpg", (string)uploadReport["PageList"][0]["PicPath"]);
            Assert.Null(uploadReport["OssInfoModel"]["Secret"]);
            Assert.Equal("bucket-o1/pictures/S3_1.jpg", (string)Kept(server.UploadReports, prefixed.StudentKey)["PageList"][0]["PicPath"]);
        }

        [Fact]
        public void RefusedOrUnsentReportsAnswerAsTheyShould()
        {
            var server = TestServer.Instance;
            var noKey = NewStudent("pictures/S3_1.jpg");
            noKey.StudentKey = null;
            var template = NewStudent("modelSave/101_7/S3_1.jpg");
            var count = server.UploadReports.Count;

            // A null StudentKey makes both calls return false.
            Assert.False(QuanonexServices.SaveScanComlete(noKey));
            Assert.False(QuanonexServices.SaveUploadComlete(noKey));
            // A template path under modelSave counts as success but adds no upload report, so the
            // count is unchanged.
            Assert.True(QuanonexServices.SaveUploadComlete(template));
            Assert.Equal(count, server.UploadReports.Count);
            // A page with no PicPath makes the upload call fail.
            Assert.False(QuanonexServices.SaveUploadComlete(NewStudent(null)));
        }

        [Fact]
        public void StorageSettingsComePerOrg()
        {
            // Platform is a setting of the shared server that it hands back in each OssInfo.
            TestServer.Instance.Platform = "6";

            var info = QuanonexServices.GetOssInfo("Org9");

            // The bucket is built from the org name in lower case, the endpoint is the server's
            // storage folder, each org gets its own access key, and an empty org yields null.
            Assert.Equal("bucket-org9", info.Bucket);
            Assert.Equal(TestServer.Instance.StorageFolder, info.EndPoint);
            Assert.Equal("6", info.Platform);
            Assert.False(string.IsNullOrEmpty(info.Secret));
            Assert.NotEqual(info.AccessKey, QuanonexServices.GetOssInfo("Org10").AccessKey);
            Assert.Null(QuanonexServices.GetOssInfo(""));
        }

        [Fact]
        public void WebSocketServiceAnswersAndPushesAndChecksTheCertificate()
        {
            var factory = WebSocketServerFactory.GetInstances();
            var ports = new List<string> { "18181", "18182" };
            // Holding port 18181 makes the factory fall through to 18182, which the client then
            // uses; the listener is stopped once start has returned.
            var blocker = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 18181);
            blocker.Start();
            try
            {
                Assert.True(factory.StartWebSocketServer("AnswerCardScanner", ports, new List<RequestServlateInterface> { new CheckHeartbeatHandle(), new AuthenticationHandle() }));
            }
            finally
            {
                blocker.Stop();
            }

            var received = new BlockingCollection<JObject>();
            using (var client = new WebSocketSharp.WebSocket("ws://127.0.0.1:18182/AnswerCardScanner"))
            {
                client.OnMessage += (s, e) => received.Add(JObject.Parse(e.Data));
                client.Connect();
                JObject reply;

                client.Send("{\"action\":\"CheckHeartbeat\",\"actionId\":\"a-1\"}");
                Assert.True(received.TryTake(out reply, 10000));
                // Each reply echoes the request's actionId; a heartbeat answers with errorCode
                // 119, and authentication answers with no errorCode.
                Assert.Equal("119", (string)reply["errorCode"]);
                Assert.Equal("a-1", (string)reply["actionId"]);

                client.Send("{\"action\":\"Authentication\",\"actionId\":\"a-3\"}");
                Assert.True(received.TryTake(out reply, 10000));
                Assert.Null((string)reply["errorCode"]);
                Assert.Equal("a-3", (string)reply["actionId"]);

                client.Send("{\"action\":\"Nothing\",\"actionId\":\"a-2\"}");
                Assert.True(received.TryTake(out reply, 10000));
                Assert.Equal(((int)HttpState.RequestError).ToString(), (string)reply["errorCode"]);
                Assert.Equal("a-2", (string)reply["actionId"]);

                // Text that is not JSON is still answered with RequestError.
                client.Send("not json");
                Assert.True(received.TryTake(out reply, 10000));
                Assert.Equal(((int)HttpState.RequestError).ToString(), (string)reply["errorCode"]);

                // eachMessage pushes a result to connected clients without any request.
                factory.eachMessage(new ReturnResult { errorCode = "300", message = "扫描完成!", actionId = "999" });
                Assert.True(received.TryTake(out reply, 10000));
                Assert.Equal("300", (string)reply["errorCode"]);
            }

            // A self-signed throwaway certificate for 127.0.0.1, with an empty password.
            var pfx = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "keystore-test.pfx"));
            // The package's MD5 as upper-case hex without dashes; it is passed lower-cased below.
            var md5 = BitConverter.ToString(MD5.Create().ComputeHash(pfx)).Replace("-", "");
            var pkg = Convert.ToBase64String(pfx);
            // A package whose given MD5 does not match is still written to keyStoreFileName, yet
            // the call returns false.
            Assert.False(factory.InitKeyStore(new KeystoreInfo { md5 = "00000000000000000000000000000000", pkg = pkg }));
            Assert.Equal(pfx, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, WebSocketServerFactory.keyStoreFileName)));
            // With no package, a matching MD5 of the file already on disk makes the call succeed.
            Assert.True(factory.InitKeyStore(new KeystoreInfo { md5 = md5.ToLower(), pkg = null }));
        }
    }
}
