using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quanevel.Common.Utility.Logger
{
    public partial class LoggingForm : Form
    {
        private object lockObj = new object();
        public LoggingForm()
        {
            InitializeComponent();

            LogManager.Instance.AttachLoggingMessage();
            LogManager.Instance.LoggingMessageEvent += Instance_LoggingMessageEvent;
            FormClosing += LoggingForm_FormClosing;
            FormClosed += LoggingForm_FormClosed;
        }

        private void LoggingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the user closes it, hiding instead of closing keeps the form and its event
            // subscription alive, so it can be shown again. An application exit or a Windows
            // shutdown closes it.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void LoggingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A closed form is released and takes no more entries.
            LogManager.Instance.LoggingMessageEvent -= Instance_LoggingMessageEvent;
        }

        private void Instance_LoggingMessageEvent(log4net.Core.LoggingEvent obj)
        {
            // The appenders raise this event on whatever thread logged the entry, so the UI work
            // is marshalled onto the form's thread. This needs the window handle: before the form
            // is first shown, or once it is gone, the entry goes to the log files alone.
            if (!this.IsHandleCreated)
            {
                return;
            }
            this.BeginInvoke(new Action(() =>
            {
                // Any new entry reopens a hidden window, even one dropped just below by the Debug
                // filter.
                if (!this.Visible)
                {
                    Show();
                }
                // Debug entries are still written to file. Only the live view skips them while the
                // box is unchecked.
                if (obj.LoggerName.ToLower() == "logdebug" && !HasDebug)
                {
                    return;
                }
                // The colour is set before appending so the new text takes it; the match is on the
                // logger name, not the log level.
                if (obj.LoggerName.ToLower() == "logwarning")
                {
                    rtbMsg.SelectionColor = Color.Olive;
                }
                else if (obj.LoggerName.ToLower() == "logerror")
                {
                    rtbMsg.SelectionColor = Color.Red;
                }
                else
                {
                    rtbMsg.SelectionColor = Color.Black;
                }
                var exceptionStr = obj.GetExceptionString();
                
                var outMsg = string.Format("[{0}][{1}]:{2}",
                    obj.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                     obj.LoggerName,
                    obj.MessageObject);
                rtbMsg.AppendText(outMsg);
                if (!string.IsNullOrEmpty(exceptionStr))
                {
                    rtbMsg.AppendText("\r\n"+exceptionStr);
                }
                rtbMsg.AppendText("\r\n");
                rtbMsg.ScrollToCaret();
            }));
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            rtbMsg.Clear();
        }

        private void btnGC_Click(object sender, EventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public bool HasDebug
        {
            get { return cbDebug.Checked; }
        }
    }
}
