/*
 * Backs a contact search screen. The search command sends ContactEntry to a personal-directory
 * endpoint, deserializes the returned UserAD list into UsersOC for binding, and sets flags the
 * view binds to. textValid marks a null or empty result, isExp is reset on each search, and
 * actIndVisible serves both as the busy indicator and as the check that stops a second lookup from
 * starting. Each label command takes a bound string: a phone number opens the dialer, and any
 * other field is copied to the clipboard with a confirmation alert. OperationCompeleted is raised
 * after every search tap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Core;
using lk.Models;
using lk.ViewModels;
using Newtonsoft.Json;
namespace lk.Pages.Phones
{
    public class NewContactPageVM : INotifyPropertyChanged
    {
        private bool _textValid;
        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<UserAD> UsersOC { get; set; }
        public IList<UserAD> Users { get; set; }
        public string ContactEntry { get; set; }
        /// <summary>
        /// The setters of textValid, isExp and actIndVisible raise PropertyChanged only when the
        /// value actually changes, so the repeated assignments in Load do not re-notify bindings
        /// needlessly.
        /// </summary>
        public bool textValid
        {
            get { return _textValid; }
            set
            {
                if (_textValid != value)
                {
                    _textValid = value;
                    OnPropertyChanged("textValid");
                }
            }
        }
        private bool _isExp;
        public bool isExp
        {
            get { return _isExp; }
            set
            {
                if (_isExp != value)
                {
                    _isExp = value;
                    OnPropertyChanged("isExp");
                }
            }
        }
        private bool _actIndVisible;
        public bool actIndVisible
        {
            get { return _actIndVisible; }
            set
            {
                if (_actIndVisible != value)
                {
                    _actIndVisible = value;
                    OnPropertyChanged("actIndVisible");
                }
            }
        }
        /// <summary>
        /// Property names are passed as literal strings, so renaming a bound property also needs
        /// the matching string here changed.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public ICommand TapSearch { get; set; }
        public Command<string> TapLabelTitle { get; }
        public Command<string> TapLabelEMail { get; }
        public Command<string> TapLabelPhone { get; }
        public Command<string> TapLabelCompany { get; }
        public Command<string> TapLabelOfficeName { get; }

        public event EventHandler<EventArgs> OperationCompeleted;

        public NewContactPageVM()
        {
            textValid = false;
            isExp = false;
            actIndVisible = false;
            Users = new List<UserAD>();
            Users.Add(new UserAD { FIO = "фио", Department = "depss" });
            UsersOC = new ObservableCollection<UserAD>();
            TapSearch = new Command(OnTappedSearch);
            TapLabelTitle = new Command<string>(OnTappedLabelTitle);
            TapLabelEMail = new Command<string>(OnTappedLabelEMail);
            TapLabelPhone = new Command<string>(OnTappedLabelPhone);
            TapLabelCompany = new Command<string>(OnTappedLabelCompany);
            TapLabelOfficeName = new Command<string>(OnTappedLabelOfficeName);
        }
        /// <summary>
        /// actIndVisible is true while Load runs, so taps during a lookup do not start another one.
        /// Load is not awaited: it returns at its first await, and OperationCompeleted fires while
        /// the request may still be pending.
        /// </summary>
        private void OnTappedSearch()
        {
            if (!actIndVisible)
                Load();
            OperationCompeleted?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Null or empty text is ignored, and clipboard or alert failures are swallowed so a tap
        /// never surfaces an exception.
        /// </summary>
        public async void OnTappedLabelTitle(string TitleText)
        {
            try
            {
                if (!string.IsNullOrEmpty(TitleText))
                {
                    await Clipboard.SetTextAsync(TitleText);
                    await Application.Current.MainPage.DisplayAlert("", "Скопировано в буфер обмена", "ОK");
                }
            }
            catch { }
        }
        public async void OnTappedLabelEMail(string EMailText)
        {
            try
            {
                if (!string.IsNullOrEmpty(EMailText))
                {
                    await Clipboard.SetTextAsync(EMailText);
                    await Application.Current.MainPage.DisplayAlert("", "Скопировано в буфер обмена", "ОK");
                }
            }
            catch { }
        }
        /// <summary>
        /// Unlike the other label commands, a phone number opens the system dialer instead of being
        /// copied; failures such as an unsupported device are swallowed.
        /// </summary>
        public async void OnTappedLabelPhone(string PhoneText)
        {
            try
            {
                if (!string.IsNullOrEmpty(PhoneText))
                    PhoneDialer.Open(PhoneText);
            }
            catch { }
        }
        public async void OnTappedLabelCompany(string CompanyText)
        {
            try
            {
                if (!string.IsNullOrEmpty(CompanyText))
                {
                    await Clipboard.SetTextAsync(CompanyText);
                    await Application.Current.MainPage.DisplayAlert("", "Скопировано в буфер обмена", "ОK");
                }
            }
            catch { }
        }
        public async void OnTappedLabelOfficeName(string OfficeNameText)
        {
            try
            {
                if (!string.IsNullOrEmpty(OfficeNameText))
                {
                    await Clipboard.SetTextAsync(OfficeNameText);
                    await Application.Current.MainPage.DisplayAlert("", "Скопировано в буфер обмена", "ОK");
                }
            }
            catch { }
        }
        
        public async Task Load()
        {
            try
            {
                // Reset on each search so that an earlier nothing-found state does not linger
                // while the new request runs.
                textValid = false;
                actIndVisible = true;
                // Unauthenticated users get an error alert and no request is made; the existing
                // UsersOC contents are left untouched.
                if (Glob.IsAut)
                {
                    // Previous results are cleared before the request, so the list is empty while
                    // loading and stays empty if the call fails.
                    UsersOC.Clear();
                    isExp = false;
                    // ContactEntry is URL-escaped and null becomes an empty query, so an entry of
                    // "ab c" is sent as userName=ab%20c.
                    string json = await Core.HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetUserAD?userName=" + Uri.EscapeDataString(ContactEntry ?? ""));
                    // The endpoint can answer with the JSON literal null; both that and an empty
                    // array set textValid instead of adding rows.
                    if (json != "null")
                    {
                        var users = JsonConvert.DeserializeObject<List<UserAD>>(json);
                        if (users.Count != 0)
                        {
                            foreach (UserAD user in users)
                            {
                                UsersOC.Add(user);
                            }
                        }
                        else
                            textValid = true;
                    }
                    else
                        textValid = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Ошибка", "Адресная книга доступна только пользователям, сначала авторизируйтесь", "OK");
                }
            }
            catch (Exception e) { await Application.Current.MainPage.DisplayAlert("Ошибка", e.Message, "OK"); }
            // This runs after every path, failures included, so the spinner hides and further
            // taps are accepted again.
            finally { actIndVisible = false; }
        }
    }
}
