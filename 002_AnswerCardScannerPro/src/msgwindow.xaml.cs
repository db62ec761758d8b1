/*
 * A modal message window. Its constructors choose the icon, the visible buttons and the captions
 * from a MsgTypeEnum value, and its ShowDialog(owner) overload picks an owner window before
 * showing. OK and Cancel store true or false in DialogResult and close the window, and ShowDialog
 * returns that value to callers such as Msg, which reduce it to a bool.
 */
using AnswerCardScannerPro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace AnswerCardScannerPro
{
    /// <summary>
    /// 消息提示框弹窗
    /// </summary>
    public partial class MsgWindow : TWindow
    {
        /// <summary>
        /// 消息显示类型
        /// </summary>
        public enum MsgTypeEnum
        {
            /// <summary>
            /// 警告
            /// </summary>
            Warning,
            /// <summary>
            /// 确认
            /// </summary>
            Confirm,
            /// <summary>
            /// 信息
            /// </summary>
            Info,
            /// <summary>
            /// 错误
            /// </summary>
            Error
        }

        public MsgWindow(string titleText, string contentText, MsgTypeEnum type = MsgTypeEnum.Confirm, string okText = "")
        {
            InitializeComponent();

            // A title of exactly 提示 is replaced with a fixed longer title, and any other title is
            // shown as given. The second constructor makes no such replacement.
            this.title.Text = titleText == "提示" ? "温馨提示" : titleText;
            this.content.Text = contentText;
            switch (type)
            {
                case MsgTypeEnum.Warning:
                    this.cancelBtn.Visibility = Visibility.Collapsed;
                    im.Source = new BitmapImage(new Uri("/AnswerCardScannerPro;component/Image/Warning.png", UriKind.RelativeOrAbsolute));
                    break;
                // Error hides Cancel, shows a fixed hint line under the message, renames OK and
                // moves the icon to the left. A non-empty okText below still overrides that
                // caption.
                case MsgTypeEnum.Error:
                    this.cancelBtn.Visibility = Visibility.Collapsed;
                    contentdetail.Visibility = Visibility.Visible;
                    contentdetail.Text = "如果再次遇到，请尝试重启本软件";
                    okBtn.Content = "我知道了";
                    im.Margin = new Thickness(46, 13, 0, 0);
                    sp.HorizontalAlignment = HorizontalAlignment.Left;
                    im.Source = new BitmapImage(new Uri("/AnswerCardScannerPro;component/Image/error.png", UriKind.RelativeOrAbsolute));
                    break;
                case MsgTypeEnum.Confirm:
                    im.Source = new BitmapImage(new Uri("/AnswerCardScannerPro;component/Image/Warning.png", UriKind.RelativeOrAbsolute));
                    break;
                // In both constructors, Info is the one type that hides the icon as well as
                // Cancel.
                case MsgTypeEnum.Info:
                    this.cancelBtn.Visibility = Visibility.Collapsed;
                    this.im.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
            // This runs after the switch so that a caller's caption takes precedence over the
            // default for the type.
            if (!string.IsNullOrEmpty(okText))
            {
                okBtn.Content = okText;
            }
        }

        /// <summary>
        /// Used by the two-caption ShowConfirm. An empty okText or cancelText keeps that button's
        /// current caption.
        /// </summary>
        public MsgWindow(string titleText, string contentText, string okText, string cancelText, MsgTypeEnum type = MsgTypeEnum.Confirm)
        {
            InitializeComponent();

            this.title.Text = titleText;
            this.content.Text = contentText;
            switch (type)
            {
                case MsgTypeEnum.Warning:
                    this.cancelBtn.Visibility = Visibility.Collapsed;
                    im.Source = new BitmapImage(new Uri("/AnswerCardScannerPro;component/Image/Warning.png", UriKind.RelativeOrAbsolute));
                    break;
                case MsgTypeEnum.Confirm:
                    im.Source = new BitmapImage(new Uri("/AnswerCardScannerPro;component/Image/Warning.png", UriKind.RelativeOrAbsolute));
                    break;
                case MsgTypeEnum.Info:
                    this.cancelBtn.Visibility = Visibility.Collapsed;
                    this.im.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
            if (!string.IsNullOrEmpty(okText))
            {
                okBtn.Content = okText;
            }
            if (!string.IsNullOrEmpty(cancelText))
            {
                cancelBtn.Content = cancelText;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves the window with the mouse. DragMove needs the left button held down, which
            // this event guarantees.
            this.DragMove();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // OK stores true and Cancel stores false; ShowDialog below returns these values.
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 打开弹出窗口
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public bool? ShowDialog(DependencyObject owner = null)
        {
            // An Owner that is already set is kept; otherwise one is chosen here before the window
            // is shown.
            if (base.Owner == null)
            {
                if (owner == null)
                {
                    // With no owner argument, the last window in TWindow.AllOpenedWindow is tried
                    // first, then the application's main window. If neither applies, the window
                    // opens without an owner.
                    var lastWindow = TWindow.AllOpenedWindow.LastOrDefault();
                    if (lastWindow != null)
                    {
                        base.Owner = lastWindow;
                    }
                    else if (this != Application.Current.MainWindow && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                    {
                        // WPF refuses to let a window own itself and refuses an owner that has
                        // never been shown, which is why this window is excluded and the main
                        // window must be visible.
                        base.Owner = Application.Current.MainWindow;
                    }
                }
                else
                {
                    // GetWindow finds the window that contains the given element. A missing or
                    // invisible window leaves Owner unset instead of failing.
                    var window = Window.GetWindow(owner);
                    if (window != null && window.IsVisible)
                    {
                        base.Owner = window;
                    }
                }
            }
            ShowDialog(null, true);
            // Returns the value stored by OK or Cancel; Msg treats anything other than true as
            // false.
            return DialogResult;
        }


    }
}
