using System.ComponentModel;

namespace AnswerCardScannerPro.Core.ViewModel
{
    /// <summary>
    /// Base of the bindable classes: raises PropertyChanged by name.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
