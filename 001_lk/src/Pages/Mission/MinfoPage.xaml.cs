/*
 * Shows one mission order and lets the user act on it. The constructor builds the title from the
 * order's number and route type, picks the main button's handler by improvement stage, and starts
 * loading the order's HTML into the web view. With no improvement stage, the button approves the
 * order through HttpHelper.KomAns; otherwise it opens AddMissPage for editing. Rejection opens
 * ComPopView with this page and the order's UID. The public Success method pops this page and
 * calls the list view model's Success, the same steps taken after a successful approval.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lk.Core;
using lk.Models;
using lk.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MinfoPage : ContentPage
    {
        /// <summary>
        /// List view model whose Success is called once this page has been popped.
        /// </summary>
        MissListPageVM missListVM;
        public lk.Models.MissOrder model;
        public MinfoPage(MissListPageVM listVM, MissOrder model)
        {
            InitializeComponent();
            missListVM = listVM;
            this.model = model;
            Title = model.Number;

            // For number 123 and route type X, the title becomes "123 (X)"; a null or empty route
            // type leaves just the number.
            if (!(string.IsNullOrEmpty(model.RouteType)) && model.RouteType.Length > 0)
            {
                Title = Title + " (" + model.RouteType + ")";
            }
            if (!(string.IsNullOrWhiteSpace(model.ImprovementStage)))
            {
                btnsogl.Text = "Редактировать";
                btnsogl.FontSize = 17;
            }
            // This check is the exact complement of the one above, so only one Clicked handler is
            // attached: approve or edit.
            if (string.IsNullOrWhiteSpace(model.ImprovementStage))
            {
                btnsogl.Clicked += btnsogl_Clicked;
            }
            else
            {
                btnsogl.Clicked += btnUpd_Clicked;
            }
                // GetData is not awaited, so the constructor returns while the HTML loads; if
                // loading fails, the indicator is hidden and an error is shown.
                GetData();
        }

        async Task GetData()
        {
            try
            {
                ActInd.IsVisible = true;
                HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                // KomInfo returns the HTML for the order's UID; any exception it throws is handled
                // by the catch below.
                htmlSource.Html = await HttpHelper.KomInfo(this.model.UID);
                wv.Source = htmlSource;
                ActInd.IsVisible = false;
            }
            catch (Exception ex)
            {
                ActInd.IsVisible = false;
                await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
            }
        }

        async void btnsogl_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The unblocking call sits after the try/catch, so the sender is re-enabled after
                // a cancel, a failure or a swallowed exception.
                Helper.Blocking(sender, false);
                if (await App.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите согласовать данную заявку?", "Да", "Отмена") == true)
                {
                    if (await HttpHelper.KomAns(this.model.UID, true, ""))
                    {
                        Helper.AnalyticsAdd("Согласование командировки", new Dictionary<string, string>
                            {
                             {"Datetime", DateTime.Now.ToString()},
                            });
                        // The page is popped first, so missListVM.Success runs only after this
                        // page is off the navigation stack.
                        await Navigation.PopAsync();
                        missListVM.Success();
                    }

                    else
                    {
                        // When KomAns returns false, a separate analytics event is logged and the
                        // user is alerted, and the page stays open.
                        Helper.AnalyticsAdd("Согласование командировки(ОШИБКА)", new Dictionary<string, string>
                            {
                             {"Datetime", DateTime.Now.ToString()},
                            });
                        await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
            }
            Helper.Blocking(sender, true);
        }
        async void btnUpd_Clicked(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            if (await App.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите редактировать командировку?", "Да", "Отмена") == true)
            {
                // The edit page gets the same order model, and this page stays on the stack
                // beneath it.
                await Navigation.PushAsync(new AddMissPage(this.model), false);
            }
            Helper.Blocking(sender, true);

        }

        async void btnnesogl_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Blocking(sender, false);

                // The popup is not opened while any other popup is showing, so repeated taps
                // cannot stack a second one.
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new ComPopView(this, this.model.UID));
                }
            }
            catch (Exception ex)
            {
            }
            Helper.Blocking(sender, true);
        }
        /// <summary>
        /// Closes this page and then calls the list view model's Success; any exception from either
        /// step is swallowed.
        /// </summary>
        public async void Success()
        {
            try
            {
                await Navigation.PopAsync();
                missListVM.Success();
            }
            catch (Exception e)
            {
            }
        }

    }


}
