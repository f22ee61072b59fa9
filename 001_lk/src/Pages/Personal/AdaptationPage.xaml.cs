/*
 * Shows an adaptation web page inside the app: the view model fetches a token from the app's
 * backend, appends it to a base address and publishes the result through the bindable url
 * property. The base address comes from the LK_ADAPTATION_URL environment variable, with a fixed
 * fallback. actIndVisible starts true; the OnCompleted command hides it and sets completed unless
 * NavigationError has already fired. NavigationError, like a failed token request, shows an alert
 * and pops the page.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Core;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdaptationPage : ContentPage
    {
        /// <summary>
        /// The view model builds its own address from the same variable and fallback in Load, so
        /// the two expressions must be kept in step.
        /// </summary>
        private string Url = Environment.GetEnvironmentVariable("LK_ADAPTATION_URL") ?? "https://hr.portal.example/adaptation";

        public AdaptationPage()
        {
            InitializeComponent();

            this.BindingContext = new AdaptationVM();
        }

        private async void icon_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the base address without a token, and any launch failure is swallowed, so
                // the tap then does nothing.
                await Browser.OpenAsync(Url, BrowserLaunchMode.SystemPreferred);
            }
            catch { }
        }
    }

    public class AdaptationVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Never reset after OnNavigationError sets it, so OnCompleted is ignored for the rest of
        /// this view model's life.
        /// </summary>
        public bool isError = false;

        public Command OnCompleted { get; set; }
        public Command NavigationError { get; set; }

        private bool _completed;
        public bool completed
        {
            get { return _completed; }
            // Notifies only on a real change, so setting the same value again triggers no binding
            // update.
            set { if (_completed != value) { _completed = value; OnPropertyChanged("completed"); } }
        }

        private bool _actIndVisible;
        public bool actIndVisible
        {
            get { return _actIndVisible; }
            set { if (_actIndVisible != value) { _actIndVisible = value; OnPropertyChanged("actIndVisible"); } }
        }

        private string _url;
        public string url
        {
            get { return _url; }
            set { if (_url != value) { _url = value; OnPropertyChanged("url"); } }
        }

        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public AdaptationVM()
        {
            actIndVisible = true;

            OnCompleted = new Command(OnCompletedReady);
            NavigationError = new Command(OnNavigationError);

            // Started without awaiting, so url stays null until the token arrives.
            Load();
        }

        public async Task Load()
        {
            try
            {
                Helper.AnalyticsAdd("Просмотр Адаптации", null);

                // The body is read as a JSON string; a null or empty result means no token was
                // issued.
                string token = JsonConvert.DeserializeObject<string>(await HttpHelper.Get(Glob.APP_PATH + "/api/PortalAuth/GetAdaptationToken", 0d));
                if (string.IsNullOrEmpty(token))
                {
                    await Application.Current.MainPage.DisplayAlert("Внимание", "Сервис временно недоступен! Попробуйте позднее.", "Ok");
                    await Application.Current.MainPage.Navigation.PopAsync();

                    return;
                }

                // For a token "abc" this gives the base address followed by "/?token=abc".
                url = (Environment.GetEnvironmentVariable("LK_ADAPTATION_URL") ?? "https://hr.portal.example/adaptation") + "/?token=" + token;
            }
            catch
            {
                // Errors from the analytics call, the request or the parsing all end here with the
                // same alert and back navigation.
                await Application.Current.MainPage.DisplayAlert("Внимание", "Сервис временно недоступен! Попробуйте позднее.", "Ok");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        public void OnCompletedReady()
        {
            if (!isError)
            {
                completed = true;
                actIndVisible = false;
            }
        }

        public async void OnNavigationError()
        {
            // Set before the alert is awaited, so an OnCompleted arriving while the alert is open
            // no longer hides the indicator.
            isError = true;

            await Application.Current.MainPage.DisplayAlert("Внимание", "Сервис временно недоступен! Попробуйте позднее.", "Ok");
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
