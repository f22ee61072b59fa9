/*
 * Holds four bindable flags, CheckAviaTh, CheckAviaBack, CheckZhDTh and CheckZhDBack, all starting
 * false. These setters do not compare first, so every assignment, even of the same value, raises
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace lk.Models
{
    public class SendMissionExp : INotifyPropertyChanged
    {
       bool IscheckAviaTh = false;
        public bool CheckAviaTh
        { 
            get => IscheckAviaTh;
            set
            {
                IscheckAviaTh = value;
                OnPropertyChanged();
            }
        }

        bool IscheckAviaBack = false;
        public bool CheckAviaBack
        {
            get => IscheckAviaBack;
            set
            {
                IscheckAviaBack = value;
                OnPropertyChanged();
            }
        }

        bool IscheckZhDTh = false;
        public bool CheckZhDTh
        {
            get => IscheckZhDTh;
            set
            {
                IscheckZhDTh = value;
                OnPropertyChanged();
            }
        }

         bool IscheckZhDBack = false;
        public bool CheckZhDBack
        {
            get => IscheckZhDBack;
            set
            {
                IscheckZhDBack = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the setter's property name, so CheckAviaTh raises an event
        /// named "CheckAviaTh", not its backing field's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
