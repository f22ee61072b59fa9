/*
 * Fetches the user's expense report orders from the server as JSON and shows one EROrderView per
 * order, or a notice when there are none. The list loads when the page is built, when the
 * Refreshing handler fires, and after the success animation ends. Success clears the list and
 * plays the animation, and OnFinish then reloads quietly.
 */
using lk.Core;
using lk.Pages.Mission.ExpenseReport.View;
using lk.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ERListPage : ContentPage
    {
        /// <summary>
        /// Set on every load that gets a response; if a load throws, it keeps its earlier value.
        /// </summary>
        private bool _hasReports = false;

        public ERListPage()
        {
            InitializeComponent();
            // Not awaited, so the constructor returns before the data arrives; Load catches its
            // own errors.
            Load();
        }

        public async Task Load(bool quiet = false)
        {
            try
            {
                // Clearing first keeps a reload from adding a second copy of every view.
                stLayout.Children.Clear();

                // quiet set to true loads quietly, without the activity indicator; a failed load
                // leaves the indicator visible and the list empty.
                if (!quiet)
                    ActInd.IsVisible = true;

                var json = await HttpHelper.Get(string.Format("{0}/api/Mission/GetExpenseReportList?operation_code=1&test={1}", Glob.APP_PATH, Glob.isTestKom), 0);
                var result = JsonConvert.DeserializeObject<List<Models.MissOrder>>(json);
                // If the JSON is "null", result is null, so this throws and the empty catch
                // swallows it.
                if (result.Count == 0)
                {
                    stLayout.Children.Add(new Label
                    {
                        Text = "У вас нет активных заявок или данный раздел вам недоступен!",
                        Margin = new Thickness(0, 10, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize = 16,
                        HeightRequest = 200
                    });
                    _hasReports = false;
                }
                else
                {
                    _hasReports = true;
                    // The list is built in the reverse of the server's order, so the last order
                    // returned appears first.
                    result.Reverse();
                    foreach (var item in result)
                    {
                        EROrderView missionOrderView = new EROrderView(item, this);
                        stLayout.Children.Add(missionOrderView);
                    }
                }

                ActInd.IsVisible = false;
            }
            catch
            {

            }
        }
        public void Success()
        {
            stLayout.Children.Clear();
            // The animation is hidden again when OnFinish runs after it ends, which reloads the list.
            animationView.IsVisible = true;
            animationView.PlayAnimation();
        }

        private void Refreshing(object sender, EventArgs e)
        {
            // Not awaited, so it does not block the event and shows the indicator.
            Load();
        }

        private void OnFinish(object sender, EventArgs e)
        {
            animationView.IsVisible = false;
            Load(true);
        }
    }
}
