/*
 * A modal toast window that shows the given text and closes itself when its PromptMessage
 * storyboard, taken from the window's resources, completes.
 */
using System;
using System.Windows.Media.Animation;
using AnswerCardScannerPro.Controls;

namespace AnswerCardScannerPro
{
    /// <summary>
    /// 弹出消息提示框
    /// </summary>
    public partial class MsgPrompt : TWindow
    {
        private Storyboard PromptMessage;

        public MsgPrompt(string content = "")
        {
            InitializeComponent();
            // An empty content keeps whatever text the window's markup sets.
            if (!string.IsNullOrEmpty(content))
            {
                this.PART_PromptText.Text = content;
            }
            PromptMessage = (Storyboard)this.FindResource("PromptMessage");
            // Removing before adding keeps at most one subscription of this handler, so Close runs
            // once per completion.
            PromptMessage.Completed -= PromptMessage_Completed;
            PromptMessage.Completed += PromptMessage_Completed;
            PromptMessage.Begin();
        }

        private void PromptMessage_Completed(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
