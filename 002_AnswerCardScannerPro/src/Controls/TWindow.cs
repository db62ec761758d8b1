using System.Collections.Generic;
using System.Windows;

namespace AnswerCardScannerPro.Controls
{
    /// <summary>
    /// Base of the program's dialogs: keeps the list of those open, so a new one can open over the
    /// last, and shows itself over an owner.
    /// </summary>
    public class TWindow : Window
    {
        /// <summary>
        /// The TWindows open now, in the order they opened.
        /// </summary>
        public static List<TWindow> AllOpenedWindow { get; } = new List<TWindow>();

        public TWindow()
        {
            Loaded += (s, e) => AllOpenedWindow.Add(this);
            Closed += (s, e) => AllOpenedWindow.Remove(this);
        }

        /// <summary>
        /// Opens over the window that holds owner, when it is visible; modal waits for the result.
        /// </summary>
        public bool? ShowDialog(DependencyObject owner, bool modal)
        {
            if (Owner == null && owner != null)
            {
                var window = GetWindow(owner);
                if (window != null && window != this && window.IsVisible)
                {
                    Owner = window;
                }
            }
            if (modal)
            {
                return ShowDialog();
            }
            Show();
            return null;
        }
    }
}
