/*
 * Handles the WebSocket request whose action is "Authentication". When an instance is created, it
 * reads the image upload quality setting from configuration.
 */
using AnswerCardScannerPro.ScannerPro;
using AnswerCardScannerUtils;
using AnswerCardScannerWebSocket;
using Fleck;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.RequestHandles
{
    internal class AuthenticationHandle : RequestServlateInterface
    {
        private int _imageUploadQualityType = ConfigurationUtils.GetIntConfig(ConfigurationName.ImageUploadQualityType);
        public void DoDispatch(RequestServlateParam servlateParam, IWebSocketConnection request,
            ReturnResult returnValue)
        {
        }

        /// <summary>
        /// The action name is fixed, because the setter throws away any value assigned to it.
        /// </summary>
        public string action
        {
            get { return "Authentication"; }
            set { }
        }
    }

}
