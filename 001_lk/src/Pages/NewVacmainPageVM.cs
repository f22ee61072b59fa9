/*
 * View model for a vacancy list page. The constructor shows the busy indicator and starts loading
 * vacancies from a web API into an observable collection the page can bind to. If the list comes
 * back empty, or any step throws, the user gets an alert and the current page is popped. Tapping
 * an item runs TapPopup with a url, which opens the details page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using lk.Models;
using lk.Core;
using System.ComponentModel;

namespace lk.Pages
{
    public class NewVacmainPageVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public Command<string> TapPopup { get; }

        bool _actIndVisible;
        public bool actIndVisible
        {
            get
            {
                return _actIndVisible;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value twice
                // notifies nothing.
                if (_actIndVisible != value)
                {
                    _actIndVisible = value;

                    OnPropertyChanged("actIndVisible");
                }
            }
        }

        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public ObservableCollection<NewVacancies> Vacancies { get; set; }

        public NewVacmainPageVM()
        {
            actIndVisible = true;

            Vacancies = new ObservableCollection<NewVacancies>();

            TapPopup = new Xamarin.Forms.Command<string>(OnTapPopup);
            // Not awaited, so the constructor returns before the data arrives and items appear
            // later through the collection's change events.
            Load();
        }

        public async Task Load()
        {
            try
            {
                var jstring = await HttpHelper.Get(Glob.APP_PATH + "/api/Vacancies/GetVacancies");
                var dataMsg = JsonConvert.DeserializeObject<List<NewVacancies>>(jstring);

                // A response body of null deserializes to null, so Count throws here and the catch
                // block handles it.
                if (dataMsg.Count != 0)
                {

                    foreach (var v in dataMsg)
                    {
                        this.Vacancies.Add(v);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Ошибка", "Раздел временно недоступен, попробуйте позднее", "Ок");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                // Reached only when nothing threw, so after a failure the indicator stays visible.
                actIndVisible = false;
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Ошибка", "Не удалось получить данные или раздел временно недоступен", "Ок");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        public async void OnTapPopup(string url)
        {
            IReadOnlyList<Page> pageStack = Application.Current.MainPage.Navigation.NavigationStack;
            // Checks the type of the topmost page, so repeated taps while a details page is on top
            // push nothing.
            if (pageStack[pageStack.Count - 1].GetType() != typeof(NewVacPageInfo))
            {
                await Application.Current.MainPage.Navigation.PushAsync(new NewVacPageInfo(url));
            }
        }
    }
}
