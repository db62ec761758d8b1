/*
 * Wraps the scanning backend's HTTP endpoints as static calls that share one HttpManager. Each URL
 * is the ScanInterfaceDomain app setting plus an endpoint-specific setting, and a response counts
 * as success only when its retCode is "000000". ManagePcNum registers the machine and stores the
 * returned number in App.MyLocalModel.PcNum, which VerifyToken then sends along with the user's
 * token. The two completion methods post a JSON copy of the student with the OSS AccessKey and
 * Secret cleared, and GetcertificationInfo loads a keystore into the WebSocket server from cached
 * or freshly fetched certificate data. Failures are logged and reported as false, null or no
 * change rather than thrown.
 */
using NTwain.Data;
using System;
using System.Linq;
using AnswerCardScannerPro.Models;
using Newtonsoft.Json.Linq;
using AnswerCardScannerPro.Utils;
using System.Configuration;
using System.Management;
using System.IO;
using Newtonsoft.Json;

namespace AnswerCardScannerPro.Service
{
    public class QuanonexServices
    {

        /// <summary>
        /// One instance, shared by every request in this class.
        /// </summary>
        private static HttpManager httpManager = new HttpManager(false);
        /// <summary>
        /// 上传完成
        /// </summary>
        /// <returns></returns>
        public static bool SaveScanComlete(AnswerCardScannerPro.Models.Student stu)
        {
            try
            {
                string url = ConfigurationManager.AppSettings["ScanInterfaceDomain"] + ConfigurationManager.AppSettings["SaveScanUrl"];

                // Ignoring nulls matters twice: the clone below skips null members, and once
                // AccessKey and Secret are set to null they are left out of the posted JSON
                // entirely.
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;

                string pars = Newtonsoft.Json.JsonConvert.SerializeObject(stu, settings);

                // The JSON round trip yields a separate object, so clearing the credentials leaves
                // the caller's stu untouched; if OssInfoModel is null, the next line throws and
                // the method returns false.
                var newStudenModel = Newtonsoft.Json.JsonConvert.DeserializeObject<AnswerCardScannerPro.Models.Student>(pars);
                newStudenModel.OssInfoModel.AccessKey = null;
                newStudenModel.OssInfoModel.Secret = null;
                pars = Newtonsoft.Json.JsonConvert.SerializeObject(newStudenModel, settings);

                JObject json = JObject.Parse(httpManager.Post(url, pars, "application/json; charset=UTF-8").Text);

                // A response without retCode makes ToString throw on null, which the catch turns
                // into false.
                if (json.SelectToken("retCode").ToString() == "000000")
                {
                    return true;
                }
                else
                {
                    Quanevel.Common.Utility.Logger.Log.Error(string.Format("接口:{0} 参数:{1} 结果:{2}", url, pars, json), "", "1");
                }
            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }
            return false;
        }


        /// <summary>
        /// 创建本地唯一编号
        /// </summary>
        public static void ManagePcNum()
        {
            try
            {
                // Registration runs only while no number is stored; a failed attempt leaves PcNum
                // empty, so the next call tries again.
                if (string.IsNullOrEmpty(App.MyLocalModel.PcNum))
                {
                    // Fallback identifier, kept if the MAC lookup throws, for example when it
                    // returns no addresses; otherwise the first MAC replaces it. Result blocks
                    // until the lookup finishes.
                    string uniqueCode = Guid.NewGuid().ToString();
                    try
                    {
                        uniqueCode = MacHelper.GetMacsAsync(false).Result[0];
                    }
                    catch (Exception e)
                    {
                        Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
                    }



                    JObject jObject = new JObject(new JProperty("systemOS", System.Environment.OSVersion.VersionString),
                            new JProperty("PCUserName", System.Environment.UserName));
                    string interfaceUrl = ConfigurationManager.AppSettings["ScanInterfaceDomain"] + ConfigurationManager.AppSettings["Register"];
                    // detailJson carries the OS and user details as a JSON string nested inside
                    // the request, not as a child object.
                    JObject requestParams = new JObject(
                      new JProperty("uniqueCode", uniqueCode),
                      new JProperty("detailJson", jObject.ToString())
                  );
                    JsonResultAgent jsonResultAgent = HttpHelper.HttpPostEx(interfaceUrl, requestParams.ToString());
                    if (jsonResultAgent.JObject.SelectToken("retCode").ToString() == "000000")
                    {
                        // The number is read from result.machineNo; if that token is absent, the
                        // exception goes to the outer catch and PcNum stays empty.
                        App.MyLocalModel.PcNum = jsonResultAgent.JObject.SelectToken("result").SelectToken("machineNo").ToString();
                    }
                    else
                    {
                        Quanevel.Common.Utility.Logger.Log.Error(jsonResultAgent, "", "1");
                    }
                }
            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }
        }


        /// <summary>
        /// 验证token
        /// </summary>
        /// <returns></returns>
        public static bool VerifyToken()
        {
            try
            {
                string url = ConfigurationManager.AppSettings["ScanInterfaceDomain"] + ConfigurationManager.AppSettings["verifyToken"];
                string strPar = "token=" + App.User.Token + "&userId=" + App.User.Id + "&machineNo=" + App.MyLocalModel.PcNum;
                // Same query minus the token, used only in the failure log.
                string logPar = "userId=" + App.User.Id + "&machineNo=" + App.MyLocalModel.PcNum;

                var s = httpManager.Get(url + "?" + strPar);
                JObject json = JObject.Parse(s.Text);

                // Both checks are needed: a call with a success retCode can still report a result
                // of false, and lowering the case lets "True" pass too.
                if (json.SelectToken("retCode").ToString() == "000000" && json.SelectToken("result").ToString().ToLower() == "true")
                {
                    return true;
                }
                else
                {
                    Quanevel.Common.Utility.Logger.Log.Error(string.Format("接口{0} 参数{1} 结果{2}", url, logPar, s), "", "1");
                }

            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }

            return false;
        }


        /// <summary>
        /// 获取oss信息
        /// </summary>
        /// <returns></returns>
        public static OssInfo GetOssInfo(string orgid)
        {
            try
            {
                string url = ConfigurationManager.AppSettings["ScanInterfaceDomain"] + ConfigurationManager.AppSettings["QueryOssInfoByOrgaId"];
                // Returns null both for a non-success retCode and for any exception, so callers
                // must check for null.
                var s = httpManager.Get(url + "?" + "orgaId=" + orgid);
                JObject json = JObject.Parse(s.Text);
                if (json.SelectToken("retCode").ToString() == "000000")
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<OssInfo>(json.GetValue("result").ToString());
                }
            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }
            return null;
        }





        /// <summary>
        /// 获取证书信息
        /// </summary>
        public static void GetcertificationInfo()
        {
            try
            {

                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AnswerCardScannerWebSocket.WebSocketServerFactory.keyStoreFileName);
                // Shortcut: when the keystore file exists and the cached Expire parses to a time
                // later than now, the server is initialised from the cached Md5 with no package,
                // and no request is made.
                if (File.Exists(path) && !string.IsNullOrEmpty(App.MyLocalModel.Expire))
                {
                    if (AnswerCardScannerPro.Utils.Utils.ToDateTime(App.MyLocalModel.Expire) > DateTime.Now)
                    {
                        var ks = new AnswerCardScannerWebSocket.KeystoreInfo() { md5 = App.MyLocalModel.Md5, pkg = null };
                        AnswerCardScannerWebSocket.WebSocketServerFactory.GetInstances().InitKeyStore(ks);
                        return;
                    }
                }
             


                // Reached when the file is missing or Expire is empty or past, so a fresh
                // certificate is fetched.
                string url = ConfigurationManager.AppSettings["ScanInterfaceDomain"] + ConfigurationManager.AppSettings["GetCertificateUrl"];
                var s = httpManager.Get(url);
                JObject json = JObject.Parse(s.Text);
                if (json.SelectToken("retCode").ToString() == "000000")
                {
                    // The result text goes through Utils.AESEncrypt with a fixed key, and its
                    // output must parse as JSON holding expire, sign and certificate, or the catch
                    // logs the failure.
                    var result = JObject.Parse(AnswerCardScannerPro.Utils.Utils.AESEncrypt("AES_KEY_PLACEHOLD", json.SelectToken("result").ToString()));
                    // Storing expire and sign here is what lets the shortcut check above succeed
                    // on later calls.
                    App.MyLocalModel.Expire = result.SelectToken("expire").ToString();
                    App.MyLocalModel.Md5 = result.SelectToken("sign").ToString();
                    var ks = new AnswerCardScannerWebSocket.KeystoreInfo() { md5 = App.MyLocalModel.Md5, pkg = result.SelectToken("certificate").ToString() };
                    AnswerCardScannerWebSocket.WebSocketServerFactory.GetInstances().InitKeyStore(ks);


                }
                else
                {
                    Quanevel.Common.Utility.Logger.Log.Error(url + s, "", "1");
                }




            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }
        }


        /// <summary>
        /// 上传完成
        /// </summary>
        /// <returns></returns>
        public static bool SaveUploadComlete(AnswerCardScannerPro.Models.Student stu)
        {
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.NullValueHandling = NullValueHandling.Ignore;
                var pars = Newtonsoft.Json.JsonConvert.SerializeObject(stu, settings);
                // Working copy, so the path edits below do not reach the caller's stu.
                var studentModel = Newtonsoft.Json.JsonConvert.DeserializeObject<AnswerCardScannerPro.Models.Student>(pars);

                var pages = studentModel.PageList.ToList();
                foreach (var item in pages)
                {
                    // Each path gets the bucket as a prefix unless it already contains the bucket
                    // name or is the literal text "null"; for example, Bucket "b" and PicPath
                    // "x/1.jpg" become "b/x/1.jpg".
                    if (!item.PicPath.Contains(studentModel.OssInfoModel.Bucket) && item.PicPath != "null")
                    {
                        item.PicPath = studentModel.OssInfoModel.Bucket + "/" + item.PicPath;
                    }
                    // The check runs on the path after prefixing, and a match returns true at
                    // once, so nothing is posted for that student.
                    if (item.PicPath.Contains("modelSave"))
                    {
                        return true;
                    }
                }
                // Writes the edited page list back onto the copy before it is serialized.
                studentModel.PageList = pages;

                string url = ConfigurationManager.AppSettings["ScanInterfaceDomain"] + ConfigurationManager.AppSettings["SaveUploadUrl"];
                 pars = Newtonsoft.Json.JsonConvert.SerializeObject(studentModel, settings);

                // A second clone strips the credentials for the post, while studentModel keeps
                // them.
                var newStudenModel = Newtonsoft.Json.JsonConvert.DeserializeObject<AnswerCardScannerPro.Models.Student>(pars);
                newStudenModel.OssInfoModel.AccessKey = null;
                newStudenModel.OssInfoModel.Secret = null;
                pars = Newtonsoft.Json.JsonConvert.SerializeObject(newStudenModel, settings);
                JObject json = JObject.Parse(httpManager.Post(url, pars, "application/json; charset=UTF-8").Text);
                // As in SaveScanComlete, any other retCode logs the URL, the credential-free
                // parameters and the response, then returns false.
                if (json.SelectToken("retCode").ToString() == "000000")
                {
                    return true;
                }
                else
                {
                    Quanevel.Common.Utility.Logger.Log.Error(string.Format("接口:{0} 参数:{1} 结果:{2}", url, pars, json), "", "1");
                }
            }
            catch (Exception e)
            {
                Quanevel.Common.Utility.Logger.Log.Error(e, "", "1");
            }
            return false;
        }


    }
}
