/*
 * Code-behind for a download window that hands the download to a view model and turns the view
 * model's state changes into visual states. The constructor wires the install callback and the
 * state event, picks a completion action by update type, and starts the download at once. State
 * changes are posted to the dispatcher before they touch the visuals. Closing the window stops the
 * view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace AnswerCardScanner.Update.Download
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window, IUpdateWin
    {
        UpdateWindowViewModel ViewModel;
        /// <summary>
        /// Constructing the window starts the download. Its completion actions call Show only when
        /// an owner is set and visible.
        /// </summary>
        public UpdateWindow(NewVersionJson newVersion, Func<bool> installEvent, UpdateType updateType)
        {
            InitializeComponent();
            ViewModel = new UpdateWindowViewModel(this, newVersion);
            ViewModel.InstallEvent = installEvent;
            ViewModel.UpdateStateChanged += manager_UpdateStateChanged;
            DataContext = ViewModel;
            VisualStateManager.GoToState(this.main, "DefaultState", true);
            this.Closed += UpdateWindow_Closed;

            if (updateType == UpdateType.ShowDialog)
            {
                // For ShowDialog, completion also runs InstallUpdate, whether or not the window
                // was shown.
                ViewModel.DownComleted = () =>
                {
                    if (Owner != null && Owner.IsVisible)
                    {
                        Show();
                    }
                    ViewModel.InstallUpdate();
                };
            }
            else
            {
                ViewModel.DownComleted = () =>
                {
                    if (Owner != null && Owner.IsVisible)
                    {
                        Show();
                    }
                };
            }
            // The download runs on a pool task, so the constructor returns without waiting for it.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ViewModel.ToDownload();
            });
        }

        void UpdateWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                // Any exception from Stop is ignored, so closing the window does not throw.
                ViewModel.Stop();
            }
            catch
            {
            }
        }

        void manager_UpdateStateChanged(UpdateStateEnum obj)
        {
            // Visual-state changes must run on the UI thread, and any state not listed leaves the
            // current visual state as it is.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (obj)
                {
                    case UpdateStateEnum.Default:
                        VisualStateManager.GoToElementState(this.main, "DefaultState", true);
                        break;
                    case UpdateStateEnum.Downloading:
                        VisualStateManager.GoToElementState(this.main, "DownloadState", true);
                        break;
                    case UpdateStateEnum.ReadyInstall:
                        VisualStateManager.GoToElementState(this.main, "InstallState", true);
                        break;
                    case UpdateStateEnum.DownloadErro:
                        VisualStateManager.GoToElementState(this.main, "DownloadErro", true);
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Pressing on the grid lets the user drag the whole window.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Collapses btnNoDownLoad and btnNoUpdate so neither can be clicked.
        /// </summary>
        public void HideClose()
        {
            this.btnNoDownLoad.Visibility = Visibility.Collapsed;
            this.btnNoUpdate.Visibility = Visibility.Collapsed;
        }
    }
}
