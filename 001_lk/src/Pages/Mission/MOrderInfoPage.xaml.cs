/*
 * Shows one mission order's details and lets the user cancel it, extend it or open its documents.
 * The constructor builds the title, hides the document button unless the status is "Закрыт", and
 * starts GetData, which puts HTML from HttpHelper.KomInfo into the web view. Cancel and extend
 * both require the "Закрыт" status and a confirmation. A successful cancel pops this page and
 * refreshes the ActOrdPageVM passed in. Each button handler disables the tapped control through
 * Helper.Blocking first and re-enables it at the end.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.View;
using lk.Core;
using lk.Models;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MOrderInfoPage : ContentPage
    {
        /// <summary>
        /// Owning list's view model, refreshed after a successful cancellation.
        /// </summary>
        private ActOrdPageVM actOrdPageVM;
        public MissOrder model;
        public MOrderInfoPage(ActOrdPageVM actOrd, MissOrder model)
        {
            InitializeComponent();
            actOrdPageVM = actOrd;
            this.model = model;
            this.Title = model.Number;
            // Number "12" with route type "A" gives the title "12 (A)".
            if (!string.IsNullOrEmpty(model.RouteType) && model.RouteType.Length > 0)
            {
                this.Title += " (" + model.RouteType + ")";
            }
            if (model.Status != "Закрыт")
            {
                btnDocument.IsVisible = false;
            }

            // Not awaited, so the constructor returns before the HTML arrives.
            GetData();
        }
        private async Task GetData()
        {
            try
            {
                ActInd.IsVisible = true;
                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                htmlSource.Html = await HttpHelper.KomInfo(model.UID);
                wv.Source = htmlSource;
                ActInd.IsVisible = false;
            }
            catch (Exception)
            {
                ActInd.IsVisible = false;
                await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "ok");
            }
        }
        private async void btnOtmena_Clicked(object sender, EventArgs e)
        {
            lk.Core.Helper.Blocking(sender, false);
            if (model.Status != "Закрыт")
            {
                await Application.Current.MainPage.DisplayAlert("", "Отменить командировку можно только со статусом \"Закрыт\"", "ok");
            }
            else if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите отменить командировку?", "Да", "Отмена"))
            {
                var res = await HttpHelper.KomCancellation(model.UID);
                // An empty reply counts as a failure, and any other reply besides "Успешно" is
                // shown as the server's own message.
                switch (res)
                {
                    case "Успешно":
                        await Application.Current.MainPage.DisplayAlert("", "Успешно", "ok");
                        // The page is popped before ButtonRefresh runs, so the list reloads
                        // underneath.
                        await Navigation.PopAsync();
                        actOrdPageVM.ButtonRefresh();
                        break;
                    case "":
                        await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "ok");
                        break;
                    default:
                        await Application.Current.MainPage.DisplayAlert("", res, "ok");
                        break;
                }

            }
            lk.Core.Helper.Blocking(sender, true);
        }

        private async void btnProdl_Clicked(object sender, EventArgs e)
        {
            lk.Core.Helper.Blocking(sender, false);
          
            if (model.Status != "Закрыт")
            {
                await Application.Current.MainPage.DisplayAlert("", "Продлить командировку можно только со статусом \"Закрыт\"", "ok");
            }
            else if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите продлить командировку?", "Да", "Отмена"))
            {
                // Extension opens AddMissPage with this same order model.
                await Navigation.PushAsync(new AddMissPage(model), false);
            }
            lk.Core.Helper.Blocking(sender, true);
        }

        private async void btnDocument_Clicked(object sender, EventArgs e)
        {
            lk.Core.Helper.Blocking(sender, false);
            // The document page gets only the order's UID and number.
            await Navigation.PushAsync(new AddDocumetPage2(model.UID, model.Number));
            lk.Core.Helper.Blocking(sender, true);
        }
    }
}
