/*
 * Turns the request's data into a User and makes it the current user, with its org id as the
 * shared one. It then fetches the org's OSS settings into the user and asks the scan service to
 * verify the token. The answer is 200, 605, or 500 when any step throws.
 */
using AnswerCardScannerPro.Models;
using AnswerCardScannerPro.Service;
using AnswerCardScannerWebSocket;
using Fleck;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.RequestHandles
{
    /// <summary>
    /// Answers the "SendOrg" action: the page's signed-in user becomes App.User, with its org's
    /// storage settings; a token the scan service refuses is answered as an error.
    /// </summary>
    internal class SendOrgHandle : RequestServlateInterface
    {
        public void DoDispatch(RequestServlateParam servlateParam, IWebSocketConnection request, ReturnResult returnValue)
        {
            try
            {
                // A missing data field makes this throw, and the request is answered with 500.
                var user = servlateParam.data.ToObject<User>();
                // App.User and NewUtils.UserOrgid are assigned before the OSS lookup and the token
                // check, and they stay assigned when either of those throws or the token is
                // refused.
                App.User = user;
                NewUtils.UserOrgid = user.OrgaId;
                user.OssInfoModel = QuanonexServices.GetOssInfo(user.OrgaId);
                if (QuanonexServices.VerifyToken())
                {
                    returnValue.errorCode = ((int)HttpState.Success).ToString();
                    returnValue.message = "登录成功!";
                }
                else
                {
                    returnValue.errorCode = ((int)HttpState.TokenRefused).ToString();
                    returnValue.message = "登录信息已失效,请重新登录!";
                }
            }
            catch (System.Exception exp)
            {
                returnValue.errorCode = 500.ToString();
                returnValue.message = "内部程序错误!";
                Log.Error("SendOrgHandle Error : " + exp.Message);
            }
        }

        public string action
        {
            get { return "SendOrg"; }
            set { }
        }
    }
}
