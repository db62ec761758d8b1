using System.Windows;
using AnswerCardScanner.Update.Download;

namespace AnswerCardScannerPro
{
    /// <summary>
    /// 更新提示：asks whether to update to the version the scan service offers.
    /// </summary>
    public partial class CheckUpdate : Window
    {
        public CheckUpdate()
        {
            InitializeComponent();
            var version = UpdateService.newVersion;
            if (version != null)
            {
                versionText.Text = "发现新版本 " + UpdateService.GetVersionText(version.versionCode);
                contentText.Text = version.updateContent;
            }
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
