/*
 * View model for a news page that loads a list of InfoNew items from the server and exposes it
 * with busy, empty and visibility flags for binding. The constructor starts Load without awaiting
 * it. Load shows five blank items, fetches and deserializes the list, then either replaces the
 * collection with the items in reverse order or hides the list and flags it empty. On any
 * exception it reports the error, shows an alert and pops the current page.
 */
using lk.Core;
using lk.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace lk.Pages.Quality
{
    public class QualityNewsPageVM : INotifyPropertyChanged
    {
        private ObservableCollection<InfoNew> _News;
        private bool _IsBusy;
        private bool _IsEmpty;
        private bool _IsVisible;


        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<InfoNew> News
        {
            get
            {
                return _News;
            }
            set
            {
                // Change is raised only when the reference differs, so assigning a new collection
                // in Load notifies bindings.
                if (_News != value)
                {
                    _News = value;
                    OnPropertyChanged("News");
                }
            }
        }
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                if(_IsBusy != value)
                {
                    _IsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }
        public bool IsEmpty
        {
            get
            {
                return _IsEmpty;
            }
            set
            {
                if (_IsEmpty != value)
                {
                    _IsEmpty = value;
                    OnPropertyChanged("IsEmpty");
                }
            }
        }
        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }
        /// <summary>
        /// The name passed must match the property name exactly, or bound views won't refresh.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public QualityNewsPageVM()
        {
            News = new ObservableCollection<InfoNew>();
            // Not awaited: the constructor returns before data arrives, and Load handles its own
            // exceptions.
            Load();
        }

        public async Task Load()
        {
            try
            {
                IsVisible = true;
                IsBusy = true;
                // These five default items stay in the list while the request runs and are removed
                // only when a non-empty result arrives.
                News.Add(new InfoNew());
                News.Add(new InfoNew());
                News.Add(new InfoNew());
                News.Add(new InfoNew());
                News.Add(new InfoNew());

                // A null result or an empty list takes the else branch.
                List<InfoNew> infoNews = JsonConvert.DeserializeObject<List<InfoNew>>(await HttpHelper.Get(Glob.APP_PATH + "/api/Quality/GetNews"));
                
                if(infoNews != null && infoNews.Count > 0)
                {
                    // Reverse works in place, so a server order of A, B, C is shown as C, B, A.
                    infoNews.Reverse();
                    News.Clear();
                    // Clear empties the old instance first; assigning the new one through the
                    // setter raises News so the view rebinds.
                    News = new ObservableCollection<InfoNew>();
                    foreach(var v in infoNews)
                    {
                        News.Add(v);
                    }
                }
                else
                {
                    // The blank items remain in News here; only the flags change what is shown.
                    IsVisible = false;
                    IsEmpty = true;
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Tags attached to the error report to identify where it came from.
                var properties = new Dictionary<string, string>
                {
                    { "Page", "QualityNewsPage" },
                    { "Method", "Load" }
                };
                Crashes.TrackError(ex, properties);
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
                // Runs after the alert is dismissed, leaving the page.
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }
    }
}
