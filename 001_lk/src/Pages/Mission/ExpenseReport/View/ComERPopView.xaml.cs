/*
 * Presents a popup in which a comment is typed and sent as an answer through HttpHelper.ERAns. Its
 * buttons switch which one of the three panels Page1, Page2 and Page3 is visible. Back and
 * background taps return to Page2, and a successful send closes the popup and notifies the page
 * that opened it.
 */
using lk.Core;
using lk.Pages.Mission.ExpenseReport.Page;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComERPopView : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Only ERListPage and ERinfoPage get Success called after a send; any other page type gets
        /// no notification.
        /// </summary>
        Xamarin.Forms.Page missListPage;
        public string UID;
        public ComERPopView(double width, Xamarin.Forms.Page listPage, string uid = null)
        {
            InitializeComponent();
            missListPage = listPage;
            UID = uid;
            // A width of zero or less falls back to 300, so a width of 0 gives a 300-wide entry.
            ComEntry.WidthRequest = width > 0 ? width : 300;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ComEntry.Focus();
        }
        protected override bool OnBackButtonPressed()
        {
            Page1.IsVisible = Page3.IsVisible = false;
            Page2.IsVisible = true;
            // Returning true consumes the back press, so the popup stays open and only resets to
            // Page2.
            return true;
        }
        protected override bool OnBackgroundClicked()
        {
            // A first tap outside only dismisses the keyboard; a later tap resets the panels.
            // Returning false keeps the popup open either way.
            if (ComEntry.IsFocused)
                ComEntry.Unfocus();
            else
            {
                Page1.IsVisible = Page3.IsVisible = false;
                Page2.IsVisible = true;
            }
            return false;
        }
        async void ComButtomClose_Clicked(object sender, EventArgs e)
        {
            Page1.IsVisible = true;
            Page2.IsVisible = Page3.IsVisible = false;
        }
        async void ComButtomOK_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        void ComButtomSend_Clicked(object sender, EventArgs e)
        {
            Page3.IsVisible = true;
            Page1.IsVisible = Page2.IsVisible = false;
        }

        void ComButtomExit_Clicked(object sender, EventArgs e)
        {
            Page1.IsVisible = Page3.IsVisible = false;
            Page2.IsVisible = true;
        }

        async void ComButtomSendOK_Clicked(object sender, EventArgs e)
        {
            // The answer is always sent with false as its flag.
            if (await Send(false))
            {
                await Navigation.PopPopupAsync();
                if (missListPage is ERListPage eRListPage)
                    eRListPage.Success();
                else if (missListPage is ERinfoPage eRinfoPage)
                    eRinfoPage.Success();
            }
            else
            {
                // On failure the popup stays open on Page3, so the send can be retried.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
            }
        }

        async Task<bool> Send(bool res)
        {
            try
            {
                // Any exception is turned into false, so the caller shows the alert.
                return await HttpHelper.ERAns(UID, res, ComEntry.Text);
            }
            catch { return false; }
        }
    }
}
