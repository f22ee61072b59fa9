/*
 * Carries one order record for a list: number, date, address, employee, status, identifiers, route
 * data and name parts, plus two observable members. Only ButtonText and IsSelected raise
 * PropertyChanged, and only when the new value differs; every other property is a plain
 * auto-property whose later changes are not announced.
 */
using System;
using System.ComponentModel;

namespace lk.Models
{
    public class MissOrder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        #region Props
        public string Number { get; set; }
        public DateTime Date { get; set; }
        public string Reconciliation_Address { get; set; }
        public string Employee { get; set; }
        public string Status { get; set; }
        public string UID { get; set; }
        public string RouteType { get; set; }
        /// <summary>
        /// isReport and IsHasRoute are plain flags, while CanRecall is held as a string rather than
        /// a bool.
        /// </summary>
        public bool isReport { get; set; }
        public string ImprovementStage { get; set; }
        public bool IsHasRoute { get; set; }
        public string FioF { get; set; }
        public string FioI { get; set; }
        public string FioO { get; set; }
        public string CanRecall { get; set; }
        /// <summary>
        /// The button text starts as a fixed non-empty Russian string, so each order shows it until
        /// ButtonText is changed.
        /// </summary>
        private string _ButtonText { get; set; } = "Согласовать";
        public string ButtonText { get {
                return _ButtonText;
            }
            set
            {
                if (_ButtonText != value)
                {
                    _ButtonText = value;
                    OnPropertyChanged("ButtonText");
                }
            }
        }

        /// <summary>
        /// Starts false; changing it notifies bound views, which lets a list reflect each order's
        /// selection.
        /// </summary>
        private bool _IsSelected { get; set; }
        public bool IsSelected { 
            get {
                return _IsSelected;
            }
            set
            {
                if(_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            } 
        }
        #endregion
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
