/*
 * Wraps a Card instance and exposes its Id, Title, Icon, Text and OpnPage as properties that raise
 * PropertyChanged. Each getter reads through to the card, and each setter writes to it only when
 * the value differs, then announces that property's name.
 */
using System;
using System.ComponentModel;

namespace lk.Models
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Created once in the constructor and never replaced, since the setter is private. Edits
        /// made directly on this card bypass the wrappers below, so bound views are not told about
        /// them.
        /// </summary>
        public Card card { get; private set; }
        public MainViewModel()
        {
            card = new Card();

        }

        public int Id
        {
            get { return card.Id; }
            set
            {
                if (card.Id != value)
                {
                    card.Id = value;
                    OnPropertyChanged("Id");
                }
            }
        }

        public string Title
        {
            get { return card.Title; }
            set
            {
                if (card.Title != value)
                {
                    card.Title = value;
                    OnPropertyChanged("Title");
                }
            }
        }
        public string Icon
        {
            get { return card.Icon; }
            set
            {
                if (card.Icon != value)
                {
                    card.Icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }
        public string Text
        {
            get { return card.Text; }
            set
            {
                if (card.Text != value)
                {
                    card.Text = value;
                    OnPropertyChanged("Text");
                }
            }
        }
        /// <summary>
        /// The != here compares Type references; assigning the same Type object again raises
        /// nothing.
        /// </summary>
        public Type OpnPage
        {
            get { return card.OpnPage; }
            set
            {
                if (card.OpnPage != value)
                {
                    card.OpnPage = value;
                    OnPropertyChanged("OpnPage");
                }
            }
        }

        /// <summary>
        /// Each wrapper passes its own name as a literal, so a view bound to Title refreshes when
        /// Title is set.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
