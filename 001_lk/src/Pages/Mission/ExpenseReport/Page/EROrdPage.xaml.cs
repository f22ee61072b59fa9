/*
 * Lists the user's expense report orders fetched from the Mission API, showing one EROrdView per
 * order or a notice when there are none. The constructor starts the load without awaiting it.
 * Pull-to-refresh runs the same load again.
 */
using lk.Core;
using lk.Models;
using lk.Pages.Mission.ExpenseReport.View;
using lk.Renderers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EROrdPage : ContentPage
    {
        public EROrdPage()
        {
            InitializeComponent();
            Load();
        }
        /// <summary>
        /// Exceptions, including a failed request or bad JSON, are swallowed. The page is then left
        /// as the failure found it.
        /// </summary>
        async Task Load()
        {
            try
            {
                // Clearing first keeps a reload from adding each order twice.
                stLayout.Children.Clear();
                ActInd.IsVisible = true;
                // The second argument 0 is passed to HttpHelper.Get as is.
                var res = JsonConvert.DeserializeObject<List<MissOrder>>(await HttpHelper.Get($"{Glob.APP_PATH}/api/Mission/GetExpenseReportList?operation_code=0&test={Glob.isTestKom}", 0));
                if (res.Count() == 0)
                {
                    stLayout.Children.Add(new Label() { Text = " У вас нет активных заявок", HorizontalTextAlignment = TextAlignment.Center, FontSize = 16 });
                }
                else
                {
                    foreach (var item in res)
                    {
                        stLayout.Children.Add(new EROrdView(item));
                    }
                }
                ActInd.IsVisible = false;
                
            }
            catch { }
        }

        /// <summary>
        /// Wraps the reload between Helper.Blocking calls on the sender, first with false and then
        /// with true.
        /// </summary>
        async void Refreshing(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            await refresh();
            Helper.Blocking(sender, true);
        }

        public Task refresh()
        {
            return Load();
        }
    }
}
