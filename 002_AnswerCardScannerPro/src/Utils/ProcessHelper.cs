/*
 * Finds another running process with this program's process name and restores and focuses its main
 * window through two user32 calls; any failure is only logged.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.Utils
{
    public static class ProcessHelper
    {
        /// <summary>
        /// The ShowWindow command that restores a minimized or maximized window to its normal size.
        /// </summary>
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 激活已运行的实例：brings the running instance's window to the front.
        /// </summary>
        public static void CheckRuning()
        {
            try
            {
                var current = Process.GetCurrentProcess();
                // The current process is excluded by Id. With several other instances, whichever
                // the system lists first is chosen.
                var running = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
                // A process with no visible main window has a zero handle and is left alone.
                if (running != null && running.MainWindowHandle != IntPtr.Zero)
                {
                    // Restoring comes first so a minimized window is shown before it is brought
                    // forward; ShowWindowAsync does not wait for the other process to act.
                    ShowWindowAsync(running.MainWindowHandle, SW_RESTORE);
                    SetForegroundWindow(running.MainWindowHandle);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "", "1");
            }
        }
    }
}
