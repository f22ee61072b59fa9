/*
 * Builds a page that lists active surveys. Each refresh, on appearing or from pull-to-refresh,
 * empties the shared stackLayout and calls Load. Load fetches and decrypts the person's record
 * only to tag an analytics event with their department, then fetches survey statuses and adds a
 * SurveyView for each survey of every active status. It then toggles the empty-list notice and, on
 * the main thread, shows stackLayout in MainscrollView.
 */
using lk.Core;
using lk.Models;
using lk.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyPage : ContentPage
	{
		/// <summary>
		/// Reused across refreshes: Refresh clears it before Load refills it, so views are not
		/// added twice.
		/// </summary>
		StackLayout stackLayout = new StackLayout { Spacing = 5 };
       
        bool _isRefresh;

        public bool IsRefresh
        {
            get { return _isRefresh; }
            set
            {
                _isRefresh = value;
                // Raising the change lets the binding set in the constructor update
                // RefreshLayout's refreshing state.
                OnPropertyChanged("IsRefresh");
            }
        }

        public async Task Refresh(bool IsIndRun = true)
        {
            try
            {
                stackLayout.Children.Clear();
                // Pull-to-refresh passes false, so ActInd stays hidden; Load hides it again once
                // done.
                ActInd.IsVisible = IsIndRun;
                await Load();
            }
            catch { }
        }

        public System.Windows.Input.ICommand RefreshingCommand
        {
            get
            {
                // A new Command is built on each read; IsRefresh is cleared only after the reload
                // finishes.
                return new Command(async () =>
                {
                    IsRefresh = true;
                    await Refresh(false);
                    IsRefresh = false;
                });
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Refresh();
        }

        public SurveyPage()
		{
			InitializeComponent();
            Helper.AnalyticsAdd("Просмотр опросов");
            RefreshLayout.BindingContext = this;
        }

        async Task Load()
		{
            await Task.Delay(1000);
            try
			{
                // Get info person
                string Result = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetPersonInfo", 15);

                if (Result != null)
                {
                    // The body is a JSON string holding Base64 ciphertext, which is unwrapped,
                    // decoded, AES-decrypted and then parsed as Person.
                    var responsePerson = JsonConvert.DeserializeObject<string>(Result);

                    var dataPerson = JsonConvert.DeserializeObject<Person>(
                        CryptoHelper.DecryptAes(Convert.FromBase64String(responsePerson), CryptoHelper.GetHash("<ENCRYPTION_KEY>"),
                        Convert.FromBase64String(CryptoHelper.sao)));

                    if (dataPerson != null) {
                        if (dataPerson.DivName != null) {
                           
                            // Trimming and lowercasing makes " Sales" and "sales" log as the same
                            // department.
                            Helper.AnalyticsAdd("Просмотр опросов", new Dictionary<string, string> { { "Отдел", dataPerson.DivName.Trim().ToLower() } });
                        }
                    }
                }
                
                var resStatus = await HttpHelper.Get(Glob.APP_PATH + "/api/surveys/GetStatus", 0);
                var dataStatus = JsonConvert.DeserializeObject<List<SurveysStatus>>(resStatus);

                // Reversal shows statuses in reverse server order, e.g. A, B, C display as C, B,
                // A.
                dataStatus.Reverse();

                foreach (var itemStatus in dataStatus)
                {
                    if(itemStatus.status == "active")
                    {
                        var resSurveys = await HttpHelper.Get(Glob.APP_PATH + "/api/surveys/GetSurveys/GetSurvey?id=" + itemStatus.idSurvey, 0);
                        var dataSurveys = JsonConvert.DeserializeObject<List<SurveysListModel>>(resSurveys);

                        foreach (var item in dataSurveys)
                        {
                            stackLayout.Children.Add(new SurveyView(item, itemStatus));
                        }
                    }
                }

                // An empty layout means no active survey produced a view, so the notice is shown.
                if (stackLayout.Children.Count > 0)
                {
                    ActiveSurveysInd.IsVisible = false;
                }
                else
                {
                    ActiveSurveysInd.IsVisible = true;
                }

                // Changes to the page's views are made on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainscrollView.Content = stackLayout;
                    MainscrollView.IsVisible = true;
                    ActInd.IsVisible = false;
                });
			}

			catch(Exception) 
			{ 
				
			}


		}
	}
}
