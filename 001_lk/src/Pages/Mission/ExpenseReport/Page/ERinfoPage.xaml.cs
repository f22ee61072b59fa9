/*
 * Shows an order's expense report as HTML in a web view and lets the user approve or reject it.
 * The constructor stores the list page and order, then starts loading the HTML from ERInfo by the
 * order's UID. Approving either sends ERAns directly after a confirm dialog or, for report orders,
 * opens ReportERPopView. Rejecting opens ComERPopView. Both popups are given this page, and
 * Success pops it and notifies the list page.
 */
using System.Threading.Tasks;
using lk.Core;
using lk.Models;
using lk.Pages.Mission.ExpenseReport.View;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static lk.Core.HttpHelper;


namespace lk.Pages.Mission.ExpenseReport.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ERinfoPage : ContentPage
    {

        public ERinfoPage(ERListPage listPage, MissOrder model)
        {
            InitializeComponent();
            this.ListPage = listPage;
            this.model = model;
            this.Title = model.Number;

            // GetData is not awaited, so the constructor returns before the HTML arrives, and its
            // own empty catch absorbs any load exception.
            GetData();
        }
        ERListPage ListPage;

        MissOrder model;

        async Task GetData()
        {
            try
            {
                this.ActInd.IsVisible = true;
                wv.Source = new HtmlWebViewSource
                {
                    Html = await ERInfo(model.UID)
                };
                this.ActInd.IsVisible = false;
            }
            catch (System.Exception) { }
        }
        async void btnsogl_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Blocking is called with false before the work and with true after the empty
                // catch, so the second call still runs when the work throws.
                Helper.Blocking(sender, false);
                if (!model.isReport)
                {
                    var confirmed = await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите согласовать данную заявку?", "Да", "Отмена");
                    if (confirmed)
                    {
                        // Approves with an empty comment, and only a true result leaves the page.
                        var res = await ERAns(model.UID, true, "");
                        if (res)
                        {
                            await Navigation.PopAsync();
                            ListPage.Success();
                        }
                        else//Произошла ошибка
                            await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
                    }
                }
                else
                {
                    // The empty-stack check stops a second popup from being pushed while one is
                    // already open.
                    if (PopupNavigation.Instance.PopupStack.Count == 0)
                        await PopupNavigation.Instance.PushAsync(new ReportERPopView(this.Width, this, model.UID));
                }
            }
            catch (System.Exception) { }
            Helper.Blocking(sender, true);
        }

        async void btnnesogl_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                Helper.Blocking(sender, false);
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                    await PopupNavigation.Instance.PushAsync(new ComERPopView(this.Width, this, model.UID));
            }
            catch (System.Exception) { }
            Helper.Blocking(sender, true);
        }

        /// <summary>
        /// Public so code holding this page, such as the popups, can finish the flow with the same
        /// steps as a direct approval.
        /// </summary>
        public async void Success()
        {
            try
            {
                await Navigation.PopAsync();
                ListPage.Success();
            }
            catch (System.Exception) { }
        }
    }
}
