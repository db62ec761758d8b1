using System;
using System.Windows;
using System.Windows.Interop;
using AnswerCardScannerPro.ScannerPro;
using AnswerCardScannerPro.Service;

namespace AnswerCardScannerPro
{
    /// <summary>
    /// 主窗口：shows what MainWindowViewModel keeps, and saves it when it closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
            SourceInitialized += MainWindow_SourceInitialized;
            Closed += MainWindow_Closed;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            App.MainWindowIntPtr = new WindowInteropHelper(this).Handle;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            LocalIntiData.SavePCData(App.MyLocalModel);
            LocalIntiData.SaveScanName();
            ScannerManager.Instance.CloseSession();
        }
    }
}
