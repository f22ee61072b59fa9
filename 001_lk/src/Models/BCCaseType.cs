/*
 * Holds one case type within a category for a bindable list, pairing plain identity fields with
 * observable display state. The identity fields (Id, Name, category id and name, Description,
 * IsCheck) are plain auto-properties that raise no change events. Background, expansion, info
 * visibility, count, info text and two pairs of text and border colours each raise PropertyChanged
 * through OnPropertyChanged, and only when the new value differs from the stored one.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace lk.Models
{
    public class BCCaseType : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// The setters pass string literals, so renaming a property means updating its literal too,
        /// or bound views stop refreshing.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// These six are plain auto-properties: assigning them raises no event, so a bound view
        /// keeps whatever value it read first.
        /// </summary>
        public string Id { get; set; }
        public string Name { get; set; }
        public string BCCategoryId { get; set; }
        public string BCCategoryName { get; set; }
        public string Description { get; set; }
        public bool IsCheck { get; set; }

        /// <summary>
        /// Starts as white; the setter compares before storing, so assigning the same colour again
        /// raises no event.
        /// </summary>
        Color _BackGround = Color.White;
        public Color BackGround
        {
            get
            {
                return _BackGround;
            }
            set
            {
                if (_BackGround != value)
                {
                    _BackGround = value;
                    OnPropertyChanged("BackGround");
                }
            }
        }

        /// <summary>
        /// The backing store is itself a private auto-property and starts false, so IsExpanded
        /// reads false until set.
        /// </summary>
        private bool _IsExpanded { get; set; }
        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                if (_IsExpanded != value)
                {
                    _IsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Starts true, unlike IsExpanded, so IsVisibleInfo reads true until something sets it
        /// false.
        /// </summary>
        bool _IsVisibleInfo = true;

        public bool IsVisibleInfo
        {
            get
            {
                return _IsVisibleInfo;
            }
            set
            {
                if (_IsVisibleInfo != value)
                {
                    _IsVisibleInfo = value;
                    OnPropertyChanged("IsVisibleInfo");
                }
            }
        }
        /// <summary>
        /// Starts at 0; setting Count to its current value raises nothing.
        /// </summary>
        int _Count { get; set; }
        public int Count
        {
            get
            {
                return _Count;
            }
            set
            {
                if(_Count != value)
                {
                    _Count = value;
                    OnPropertyChanged("Count");
                }
            }
        }
        /// <summary>
        /// The M text and border colours share one starting hex value, and the P pair share
        /// another. Each of the four is notified separately, so changing a text colour leaves its
        /// border colour as it was.
        /// </summary>
        Color _MTextColor = Color.FromHex("#b3b3b3");
        public Color MTextColor { get { return _MTextColor; } set{ if (_MTextColor != value)
                { 
                    _MTextColor = value;
                    OnPropertyChanged("MTextColor");
                }
            } 
        }

        Color _MBorderColor = Color.FromHex("#b3b3b3");
        public Color MBorderColor
        {
            get => _MBorderColor;
            set
            {
                if (_MBorderColor != value)
                {
                    _MBorderColor = value;
                    OnPropertyChanged("MBorderColor");
                }
            }
        }

        Color _PTextColor = Color.FromHex("#00487c");
        public Color PTextColor
        {
            get => _PTextColor;
            set
            {
                if (_PTextColor != value)
                {
                    _PTextColor = value;
                    OnPropertyChanged("PTextColor");
                }
            }
        }

        Color _PBorderColor = Color.FromHex("#00487c");
        public Color PBorderColor
        {
            get => _PBorderColor;
            set
            {
                if (_PBorderColor != value)
                {
                    _PBorderColor = value;
                    OnPropertyChanged("PBorderColor");
                }
            }
        }

        /// <summary>
        /// Starts null; the != check is ordinary string equality, so assigning an equal string
        /// again raises no event.
        /// </summary>
        string _TextInfo { get; set; }
        public string TextInfo
        {
            get
            {
                return _TextInfo;
            }
            set
            {
                if (_TextInfo != value)
                {
                    _TextInfo = value;
                    OnPropertyChanged("TextInfo");
                }
            }
        }
    }
}
