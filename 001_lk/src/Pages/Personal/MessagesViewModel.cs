/*
 * Backs a private-messages screen: the constructor starts loading the list from the app's API, and
 * getmessages refills the shared Messages collection in reversed order. Commands handle refresh,
 * copying a label's text, confirmed deletion and opening a message's first href. IsBusy and
 * IsRefreshing notify only on change, and both are cleared when a load ends or fails.
 */
using lk.Core;
using lk.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.Pages.Personal
{
    public class MessagesViewModel : INotifyPropertyChanged
    {
        bool isrefreshing;
        bool isbusy;
        public ICommand Copy { get; set; }
        public ICommand Refresh { get; set; }
        public ICommand Delete { get; set; }
        public Command<Models.PrivateMessage> TapText { get; }
        public bool IsRefreshing
        {
            get => isrefreshing;
            set
            {
                if (isrefreshing != value)
                {
                    isrefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }
        public bool IsBusy
        {
            get => isbusy;
            set
            {
                if (isbusy != value)
                {
                    isbusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public ObservableCollection<PrivateMessage> Messages { get; set; }
        public MessagesViewModel()
        {
            // Exceptions here are swallowed, so any command assigned after the failing step stays
            // null.
            try
            {
                Core.Helper.AnalyticsAdd("Просмотр личных сообщений", null);
                IsBusy = true;
                // Created once and refilled by later loads, since the Messages setter raises no
                // change notification.
                Messages = new ObservableCollection<PrivateMessage>();
                // This returns at its first await, so the constructor does not wait for the load.
                // IsBusy stays true until the load ends.
                this.getmessages();

                TapText = new Command<Models.PrivateMessage>(OnTapText);
                Refresh = new Command(OnRefresh);
                Copy = new Command(OnCopy);
                Delete = new Command(OnDelete);
            }
            catch (Exception)
            {
            }
        }

        private async void OnDelete(object obj)
        {
            var confirmdialog =
               await Application.Current.MainPage.DisplayAlert("Внимание", "Вы действительно хотите удалить сообщение? Это действие необратимо.", "Да", "Отмена");

            if (confirmdialog)
            {
                var response =
                    await HttpHelper.Get(Glob.APP_PATH + "/api/Content/DeletePrivateMessage?id=" + obj.ToString(), 0);
                // A null response shows the error, and "True" also counts as success. Success only
                // sets IsRefreshing and does not reload here.
                if (response?.ToLower() == "true")
                {
                    IsRefreshing = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Ошибка", "Произошла ошибка. Обратитесь к поддержке приложения.", "ОК");
                }
            }
        }

        private async void OnCopy(object sender)
        {
            // Throws if sender is not a Label.
            var text = ((Label)sender).Text;
            // When the password marker is present, only what StringHelper.Substring returns
            // between it and "</div>" is copied.
            if (text.Contains("Ваш пароль: "))
            {
                await SetClipboard(StringHelper.Substring(text, "Ваш пароль: ", "</div>", StringComparison.Ordinal), "Пароль скопирован в буфер обмена");
            }
            else
            {
                await SetClipboard(text, "Скопировано в буфер обмена");
            }
        }

        private async Task SetClipboard(string textCopy, string message)
        {
            // Clipboard or alert failures are swallowed, so no notice may appear.
            try
            {
                await Clipboard.SetTextAsync(textCopy);
                await Application.Current.MainPage.DisplayAlert("", message, "ОK");
            }
            catch { }
        }

        void OnRefresh()
        {
            // getmessages clears this flag when the load is done.
            IsRefreshing = true;
            this.getmessages();
          
        }

        public async void getmessages() {
            try
            {
                // Failures while fetching, parsing or reversing, such as a JSON body of null, go
                // to the catch.
                var response = await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetPrivateMessage", 0);
                var messages = JsonConvert.DeserializeObject<ObservableCollection<PrivateMessage>>(response);
                // Reversed, so [a, b, c] from the API displays as c, b, a.
                var messages_reverse = new ObservableCollection<PrivateMessage>(messages.Reverse());

                // Clearing and re-adding keeps the same bound collection instance.
                Messages.Clear();
                foreach (var message in messages_reverse)
                {
                    Messages.Add(message);
                }
                IsRefreshing = false;
                // IsBusy stays true for one second after the list is filled.
                await Task.Delay(1000);
                IsBusy = false;
            }
            catch (Exception)
            {
                IsRefreshing = IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Произошла ошибка. Обратитесь к поддержке приложения.", "ОК");
            }
        }
        private void OnTapText(Models.PrivateMessage message)
        {
            try {
                // The whole match, not group 1, is used and is stripped by hand: <a href='x'>
                // gives href='x', then x.
                string hrefPattern = "href\\s*=\\s*(?:[\"'](?<1>[^\"']*)[\"']|(?<1>\\S+))";
                var link = Regex.Match(message.MsText, hrefPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1)).ToString();
                link = link.Replace("href=", "");
                link = link.Replace("\"", "");
                link = link.Replace("'", "");

                // No match yields an empty string, so messages without an href ignore taps.
                if (string.IsNullOrWhiteSpace(link))
                    return;

                // Values that are not absolute URIs make the Uri constructor throw. That exception
                // and a regex timeout after one second are both swallowed.
                Device.OpenUri(new Uri(link));
            }
            catch (Exception)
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
