/*
 * View model for a page that fetches a list of items from the server, shows them, and lets the
 * user pick some. The constructor wires the commands and starts Load. Load switches MainState from
 * Loading to Success once References is filled, or shows an alert and leaves the page on failure.
 * The tap commands change state stored on each item, and ButtonReady passes the checked items to
 * ConfirmPage.
 */
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace lk.Pages
{
    public class RefPageVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        #region Commands  

        public Command ButtonReady { get; }

        public Command<BCCaseType> TapImage { get; }
        public Command<BCCaseType> TapFrame { get; }


        #endregion

        #region Fields

        LayoutState mainState = LayoutState.Loading;

        /// <summary>
        /// Every set raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        public LayoutState MainState
        {
            get => mainState;
            set
            {
                mainState = value;
                OnPropertyChanged("MainState");
            }
        }

        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        
        #endregion

        #region Lists

        public ObservableCollection<BCCaseType> References { get; set; }

        #endregion

        public RefPageVM()
        {
            References = new ObservableCollection<BCCaseType>();
            TapImage = new Command<BCCaseType>(OnTapImage);
            TapFrame = new Command<BCCaseType>(OnTapFrame);
            ButtonReady = new Command(OnTapButtonReady);
            // Load is started without awaiting, so References begins empty and MainState stays
            // Loading until the response arrives.
            Load();
        }


        public async Task Load()
        {
            try
            {

                MainState = LayoutState.Loading;
                var responseStr = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetRefs?version=2.0", 0);
                Answer answer = JsonConvert.DeserializeObject<Answer>(responseStr);

                // A nonzero code marks a server-side failure; message then holds a JSON-encoded
                // string shown to the user before the page is popped.
                if (answer.code != 0)
                {
                    string message = JsonConvert.DeserializeObject<string>(answer.message.ToString());
                    await Application.Current.MainPage.DisplayAlert("", message, "OK");
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }

                // On success the same message field holds a JSON array of items.
                List<BCCaseType> rfs = JsonConvert.DeserializeObject<List<BCCaseType>>(answer.message.ToString());

                // Items are appended one by one without clearing the collection, so bound views
                // see each Add.
                foreach (var r in rfs)
                {
                    References.Add(r);
                }
                MainState = LayoutState.Success;
            }
            catch (System.Exception ec)
            {
                // Any failure, whether network, parsing or alert, ends here with a generic alert
                // and a pop.
                await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка при получении данных, попробуйте позже", "OK");
                await Application.Current.MainPage.Navigation.PopAsync();

            }
        }

        void OnTapImage(BCCaseType reference)
        {
            // Items with a blank Description never expand, since there is nothing to reveal.
            if (!string.IsNullOrWhiteSpace(reference.Description))
            {
                if (!reference.IsExpanded)
                    reference.IsExpanded = true;
                else
                    reference.IsExpanded = false;
            }
        }

        void OnTapFrame(BCCaseType reference)
        {

            // Selects when the background is white or the item is unchecked. For example, a
            // checked item with the tinted background is deselected, but a checked item that is
            // still white stays selected.
            if (reference.BackGround == Color.White || (!reference.IsCheck))
            {
                reference.BackGround = Color.FromHex("#DEECFD");
                reference.IsCheck = true;
            }
            else
            {
                reference.BackGround = Color.White;
                reference.IsCheck = false;
            }
        }

        async void OnTapButtonReady()
        {
            try
            {
                List<BCCaseType> refs = new List<BCCaseType>();
                foreach (var r in References)
                {
                    if (r.IsCheck)
                        refs.Add(r);
                }
                // With nothing checked, the tap does nothing.
                if (refs.Count > 0)
                    await Application.Current.MainPage.Navigation.PushAsync(new ConfirmPage(refs));
            }
            catch (System.Exception ec)
            {
            }
        }
        
    }
}
