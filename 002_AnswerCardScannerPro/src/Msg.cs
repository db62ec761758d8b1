/*
 * Static helpers that open modal message windows. Each Show method builds a MsgWindow with a
 * message type and button captions, centers it on its owner, shows it through
 * MsgWindow.ShowDialog(owner), and turns the nullable result into a plain bool. ShowPrompt instead
 * shows a MsgPrompt that closes by itself.
 */
using System.Windows;

namespace AnswerCardScannerPro
{
    /// <summary>
    /// 消息提示框
    /// </summary>
    public static class Msg
    {
        public static bool ShowConfirm(string title, string content, string okText = "", DependencyObject owner = null)
        {
            // Comparing with == true maps both a false and a null result to false, so only the OK
            // button yields true. An empty okText keeps the button caption set by the window
            // itself.
            return new MsgWindow(title, content, MsgWindow.MsgTypeEnum.Confirm, okText) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(owner) == true;
        }
        public static bool ShowConfirm(string title, string content, string okText, string cancelText, DependencyObject owner = null)
        {
            return new MsgWindow(title, content, okText, cancelText, MsgWindow.MsgTypeEnum.Confirm) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(owner) == true;
        }

        /// <summary>
        /// Unlike ShowConfirm, owner comes before okText here, so a caller passing a custom caption
        /// must also pass an owner or use a named argument.
        /// </summary>
        public static bool ShowWarning(string title, string content, DependencyObject owner = null, string okText = "")
        {
            return new MsgWindow(title, content, MsgWindow.MsgTypeEnum.Warning, okText) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(owner) == true;
        }

        public static bool ShowError(string title, string content, DependencyObject owner = null)
        {
            return new MsgWindow(title, content, MsgWindow.MsgTypeEnum.Error) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(owner) == true;
        }

        public static bool ShowInfo(string title, string content, DependencyObject owner = null)
        {
            return new MsgWindow(title, content, MsgWindow.MsgTypeEnum.Info) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(owner) == true;
        }

        public static void ShowPrompt(string content, DependencyObject owner = null)
        {
            new MsgPrompt(content) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog(owner, true);
        }

    }
}
