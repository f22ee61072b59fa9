/*
 * Keeps a bindable list of SendMissionExp items, adding one blank item each time AddButton's
 * command runs.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using lk.Models;
using Xamarin.Forms;

namespace lk.Pages.Mission.SendMission
{
    public class ExpandAdd : INotifyPropertyChanged
    {
        ObservableCollection<SendMissionExp> expands;

        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand AddButton { get; set; }

        public ExpandAdd()
        {
            AddButton = new Command(AddExp);
            // Set here so AddExp never finds a null list; no handler can be attached yet, so this
            // notification reaches nobody.
            Expands = new ObservableCollection<SendMissionExp>();
        }
        
        public void AddExp()
        {
            Expands.Add(new SendMissionExp());
        }

        public ObservableCollection<SendMissionExp> Expands
        {
            get => expands;
            // Fires only when the whole list is replaced; single additions are reported by the
            // ObservableCollection itself.
            set { expands = value; OnPropertyChanged("Expands"); }
        }

        protected void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
