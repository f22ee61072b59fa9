/*
 * Hosts a server-side mission order form in a web view, choosing between the edit and the create
 * address from the passed order. It registers the current access token as a global bearer
 * Authorization header for the web view. Both the hardware back button and the on-page button ask
 * for confirmation before popping the page. The grid row is resized when the page switches between
 * portrait and landscape.
 */
using lk.Core;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMissPage : ContentPage
    {
        /// <summary>
        /// Last allocated size, so the layout work runs only when the size actually changes and not
        /// on every repeated allocation.
        /// </summary>
        private double width;
        private double height;

        public AddMissPage (Models.MissOrder model = null)
		{
			InitializeComponent ();
            string UID = "";
            if (model != null)
            {
                Title = Title + " (" + model.Number + ")";
                UID = model.UID;
            }

            // An order with a non-blank improvement stage opens the MissionUpd form; no order, or
            // an order without a stage, opens the Mission form.
            if(model != null && !string.IsNullOrWhiteSpace(model.ImprovementStage))
                WebContent.Source = $"{Glob.APP_PATH}/WS/MissionUpd?test={Glob.isTestKom}&UID={UID}";
            else
                WebContent.Source = $"{Glob.APP_PATH}/WS/Mission?test={Glob.isTestKom}&UID={UID}";

            // The header dictionary is global to all web views and Add throws on a duplicate key,
            // so any earlier Authorization entry is removed before the current token is added.
            if (FormsWebView.GlobalRegisteredHeaders.ContainsKey("Authorization")) { FormsWebView.GlobalRegisteredHeaders.Remove("Authorization"); }
            FormsWebView.GlobalRegisteredHeaders.Add("Authorization", "Bearer " + Glob.AccessToken);
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The dialog is awaited on the main thread, so this override returns before the
                // user answers.
                Device.BeginInvokeOnMainThread(async () => {
                    try
                    {
                        bool isExit = await DisplayAlert("Внимание", "Вы действительно хотите выйти? Все изменения будут отменены.", "Да", "Нет");
                        if (isExit)
                            await Navigation.PopAsync();

                        base.OnBackButtonPressed();
                    }
                    catch (Exception Exc)
                    {
                        Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string> { { "DATETIME-USER", DateTime.Now.ToString() }, { "Page", "AddMissPage" }, { "Method", "OnBackButtonPressed" }, { "Exception", Exc.Message } });
                        Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                    }
                });
            }
            catch (Exception)
            {
            }

            // Returning true always cancels the default back navigation; the page leaves only
            // through the PopAsync above.
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    // Orientation is taken from the main page's dimensions, not the passed values;
                    // portrait gives the row 21 star units, landscape 12.
                    if (Application.Current.MainPage.Width < Application.Current.MainPage.Height)
                    {
                        GridRow.Height = new GridLength(21, GridUnitType.Star);
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // On iOS the spacer row is 20 units tall in portrait and collapsed to
                            // 0 in landscape.
                            iOSHeight.Height = 20;
                        }
                    }
                    else
                    {
                        GridRow.Height = new GridLength(12, GridUnitType.Star);
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            iOSHeight.Height = 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }



        private void FormsWebView_OnNavigationCompleted(object sender, EventArgs e)
        {
            // Hides the loading indicator once a page load finishes.
            ActInd.IsVisible = false;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Paired with the Blocking call in finally, so the sender is restored even if the
                // dialog or navigation throws.
                Helper.Blocking(sender, false);
                bool isExit = await DisplayAlert("Внимание", "Вы действительно хотите выйти? Все изменения будут отменены.", "Да", "Нет");
                if (isExit)
                    await Navigation.PopAsync();
            }
            finally
            {
                Helper.Blocking(sender, true);
            }
        }
    }
}
