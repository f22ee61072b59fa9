/*
 * Flattens the grouped question-and-answer data from a QAViewModel into one list when constructed,
 * then, on the Search command, filters that list case-insensitively by SearchText into an
 * observable suggestion list for binding. The constructor stores viewModel before calling
 * searchfill, which reads it, and any exception during setup is swallowed.
 */
using lk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Refractored.XamForms.PullToRefresh.PullToRefreshLayout;

namespace lk.ViewModels
{
    public class SearchViewModel : INotifyPropertyChanged
    {
        private QAViewModel viewModel { get; set; }
        public List<QA> searchlist { get; set; }
        public ObservableCollection<QA> suggestionlist { get; set; }
        public SearchViewModel(QAViewModel viewModel)
        {
            try
            {
                this.viewModel = viewModel;
                searchlist = new List<QA>();
                suggestionlist = new ObservableCollection<QA>();
                searchlist.AddRange(searchfill());
                // CanExecute returns false while SearchText is null or empty, so the search needs
                // some text.
                Search = new Command(() => { SearchQA(); }, () => { return !string.IsNullOrEmpty(SearchText); });
            }
            catch
            {
            }
        }
        string searchText { get; set; }
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        void SearchQA()
        {
            try
            {
                suggestionlist.Clear();
                // Keeps items whose Question or Answer contains the text ignoring case, so "pay"
                // matches "Payment". The single | evaluates both sides. An exception partway
                // through is swallowed and leaves the suggestions found so far.
                foreach (var item in searchlist.Where(c => c.Question.ToLower().Contains(SearchText.ToLower()) | c.Answer.ToLower().Contains(SearchText.ToLower())).ToList())
                {
                    // Adds new QA objects rather than the searchlist entries themselves.
                    suggestionlist.Add(new QA { Question = item.Question, Answer = item.Answer });
                }
            }
            catch (Exception)
            {
            }
        }

        public List<QA> searchfill()
        {
            List<QA> qAs = new List<QA>();
            // Copies each QA of every group once; a group with an empty QA adds nothing.
            foreach (var group in viewModel.FillData())
            {
                foreach (var qa in group.QA)
                {
                    qAs.Add(new QA { Answer = qa.Answer, Question = qa.Question });
                }
            }
            return qAs;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name only when a handler is attached.
        /// </summary>
        public void OnPropertyChanged(string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public Command Search { get; set; }
    }
}
