namespace AnswerCardScanner.Update.Download
{
    public interface IUpdateWin
    {
        void Close();

        void Hide();
    }
}
