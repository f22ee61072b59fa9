using System.ComponentModel;

namespace lk.Pages
{
    /// <summary>
    /// AutPage's binding context: IsBusy shows the skeleton on the sign-in button while a sign-in
    /// runs.
    /// </summary>
    public class AutViewModel : INotifyPropertyChanged
    {
        bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBusy)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
