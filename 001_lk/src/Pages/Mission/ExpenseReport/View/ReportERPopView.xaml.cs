/*
 * Popup that collects a comment and sends it as the answer for the expense report identified by
 * UID. Four panels, Page1 to Page4, act as steps of one dialog: each handler makes one panel
 * visible and hides the rest. Back presses and background taps return to Page2. Send-confirm
 * checks the entry and posts it through HttpHelper.ERAns with a true flag. On success it closes
 * the popup and calls Success on the calling list or info page; otherwise it shows an alert.
 */
using lk.Pages.Mission.ExpenseReport.Page;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportERPopView : PopupPage
    {
        Xamarin.Forms.Page missListPage;
        public string UID;
        public ReportERPopView(double width, Xamarin.Forms.Page listPage, string uid = null)
        {
            InitializeComponent();
            missListPage = listPage;
            UID = uid;
            // A non-positive width falls back to 300, so a width of 0 gives 300.
            ComEntry.WidthRequest = width > 0 ? width : 300;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ComEntry.Focus();
        }
        protected override bool OnBackButtonPressed()
        {
            Page1.IsVisible = Page3.IsVisible = Page4.IsVisible = false;
            Page2.IsVisible = true;
            // Returning true consumes the hardware back press, so the popup stays open and only
            // switches to Page2.
            return true;
        }
        protected override bool OnBackgroundClicked()
        {
            // While the entry has focus, a tap outside only dismisses the keyboard; a later tap
            // switches to Page2. Returning false keeps the popup open in both cases.
            if (ComEntry.IsFocused)
            {
                ComEntry.Unfocus();
            }
            else
            {
                Page1.IsVisible = Page3.IsVisible = Page4.IsVisible = false;
                Page2.IsVisible = true;
            }
            return false;
        }
        async void ComButtomClose_Clicked(object sender, EventArgs e)
        {
            Page1.IsVisible = true;
            Page2.IsVisible = Page3.IsVisible = Page4.IsVisible = false;
        }
        async void ComButtomOK_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }
        void ComButtomSend_Clicked(object sender, EventArgs e)
        {
            Page3.IsVisible = true;
            Page1.IsVisible = Page2.IsVisible = Page4.IsVisible = false;
        }
        void ComButtomExit_Clicked(object sender, EventArgs e)
        {
            Page1.IsVisible = Page3.IsVisible = Page4.IsVisible = false;
            Page2.IsVisible = true;
        }
        void ComButtomIsEmpty_Clicked(object sender, EventArgs e)
        {
            Page4.IsVisible = Page2.IsVisible = Page3.IsVisible = false;
            Page1.IsVisible = true;
        }
        async void ComButtomSendOK_Clicked(object sender, EventArgs e)
        {
            // Blank or whitespace-only text shows Page4 instead of sending anything.
            if (string.IsNullOrWhiteSpace(ComEntry.Text))
            {
                Page1.IsVisible = Page2.IsVisible = Page3.IsVisible = false;
                Page4.IsVisible = true;
                return;
            }
            if (await Send(true))
            {
                await Navigation.PopPopupAsync();
                // Only these two page types are notified; any other page passed to the constructor
                // gets no callback.
                if (missListPage is ERListPage list)
                {
                    list.Success();
                }
                else if (missListPage is ERinfoPage info)
                {
                    info.Success();
                }
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
            }
        }
        async Task<bool> Send(bool res)
        {
            try
            {
                return await lk.Core.HttpHelper.ERAns(UID, res, ComEntry.Text);
            }
            catch
            {
                return false;
            }
        }
    }
}
