/*
 * Backs a personal notifications page: it loads the user's push messages from the server API as
 * JSON and shows them newest-first in an observable collection for the view to bind to.
 * IsRefreshing raises change notices so a pull-to-refresh control can show progress. Tapping a
 * message pulls the first href value out of its text and opens it. Errors are caught and ignored.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using lk.Core;
using lk.Models;

namespace lk.Pages.Personal
{
    public class PushesViewModel : INotifyPropertyChanged
    {
        public ICommand Refresh { get; set; }
        public Command<PushIn> TapText { get; }

        private bool isrefreshing;
        public bool IsRefreshing
        {
            get => isrefreshing;
            set
            {
                // Notifies only on a real change, so bindings don't fire for repeated sets.
                if (isrefreshing != value)
                {
                    isrefreshing = value;
                    OnPropertyChanged("IsRefreshing");
                }
            }
        }

        public ObservableCollection<PushIn> Pushes { get; set; }


        public PushesViewModel()
        {
            try
            {
                Helper.AnalyticsAdd("Просмотр личных уведомлений");
                Pushes = new ObservableCollection<PushIn>();
                // Not awaited, so the constructor carries on while the request runs.
                getpushes();
                Refresh = new Command(OnRefresh);
                TapText = new Command<PushIn>(OnTapText);
            }
            catch (Exception ex)
            {
            }
        }
        public async void getpushes()
        {
            try
            {
                IsRefreshing = true;

                var response = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetPushes");
                var pushes = JsonConvert.DeserializeObject<List<PushIn>>(response);
                // Reverses the server order, for example a, b, c becomes c, b, a.
                pushes.Reverse();

                // Clearing happens after deserialization, so a failed request or a null result
                // keeps the old items, and a refresh replaces the list instead of appending to it.
                Pushes.Clear();
                foreach (var push in pushes)
                {
                    Pushes.Add(push);
                }

                IsRefreshing = false;
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
            }
        }
        private void OnRefresh()
        {
            IsRefreshing = true;
            getpushes();
        }

        private void OnTapText(PushIn push)
        {
            try
            {
                string url_pattern = @"href\s*=\s*(?:[""'](?<1>[^""']*)[""']|(?<1>\S+))";
                // A regex timeout or an invalid Uri throws into the catch, so the tap does
                // nothing.
                string link = Regex.Match(push.Text, url_pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)).ToString();
                link = link.Replace("href=", "");
                link = link.Replace(@"""", "");

                if (!string.IsNullOrWhiteSpace(link))
                {
                    Device.OpenUri(new Uri(link));
                }
            }
            catch (Exception ex)
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

    }
}
