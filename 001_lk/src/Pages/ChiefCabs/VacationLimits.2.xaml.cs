using lk.Controls;
using lk.CustomElements;
using lk.Models;
using lk.Models.Configs;
using lk.Services;
using lk.View.DataTemplates;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.ChiefCabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VacationLimits : ContentPage
    {
        /// <summary>
        /// The subscription is registered on this page instance and is not removed in this class.
        /// </summary>
        public VacationLimits()
        {
            InitializeComponent();

            Title = "Лимиты отпусков";

            // Get Vacation List
            _ = UpdatePageAsync();

            // Listen message from ChiefCabsAmbUpdateService
            MessagingCenter.Subscribe<MySingleton>(this, "VacationsRefreshList", async (sender) => await UpdateVacCollection());
        }

        // Row layout for one vacation limit: code, name, count, used, remain and a separator line
        public DataTemplate LimitsItemTemplate => new DataTemplate(() =>
        {
            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The second row is exactly one unit high to hold the separator line below the data.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            // Binding paths are property names on the item's binding context and must match it
            // exactly.
            grid.Children.Add(CreateLimitLabel("Code"), 0, 0);
            grid.Children.Add(CreateLimitLabel("Name"), 1, 0);
            grid.Children.Add(CreateLimitLabel("Count"), 2, 0);
            grid.Children.Add(CreateLimitLabel("Used"), 3, 0);
            grid.Children.Add(CreateLimitLabel("Remain"), 4, 0);

            var separator = new BoxView
            {
                BackgroundColor = Color.FromRgb(179, 179, 179),
                HeightRequest = 1
            };
            // The separator spans all five columns (0 to 5) in the second row, whose height is
            // fixed at 1.
            grid.Children.Add(separator, 0, 5, 1, 2);

            var stack = new StackLayout { Spacing = 0 };
            stack.Children.Add(grid);
            return stack;
        });

        private static Label CreateLimitLabel(string path)
        {
            var label = new Label();
            label.SetDynamicResource(VisualElement.StyleProperty, "labelStyle");
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }

        /// <summary>
        /// Reloading on disappearing refreshes the rows from the cache before the page is next
        /// shown.
        /// </summary>
        private async void ThisPage_Disappearing(object sender, EventArgs e)
        {
            // Get Vacation List
            _ = UpdatePageAsync();
        }

        public async Task UpdatePageAsync()
        {
            // Get Vacation List
            await UpdateVacCollection();
        }

        public async Task UpdateVacCollection()
        {
            // Select All From Cash
            SQLite_Stuff mysqllite = new SQLite_Stuff();
            List<LimitsTable> limitTableItemList = await mysqllite.SelectLimitsTableData();
            // An empty or null cache result leaves the rows already on the page unchanged; the
            // list is only cleared when there is data to replace it.
            if (limitTableItemList != null && limitTableItemList.Count > 0)
            {
                // The first entry holds the localized column captions, so the header row is
                // rendered with the same template as the data rows.
                List<DocxModel> lim = ArrayStuff.ToDocxModel(MainPage.LanguageSet["Code"], MainPage.LanguageSet["Name"], MainPage.LanguageSet["Count"], MainPage.LanguageSet["Used"], MainPage.LanguageSet["Remain"]);
                foreach (var item in limitTableItemList)
                {
                    // Remaining days are computed here as Count minus Used, e.g. Count 28 and Used
                    // 10 give 18; a negative result is shown as is.
                    lim.Add(new DocxModel(item.Code, item.Name, item.Count.ToString(), item.Used.ToString(), (item.Count - item.Used).ToString()));
                }

                // Clear
                stackUser.Children.Clear();

                // Add New
                foreach (var item in lim)
                {
                    stackUser.Children.Add(new LimitsTableTemplate(item.Column01, item.Column02, item.Column03, item.Column04, item.Column05));
                }
            }
        }
    }
}
