/*
 * Rejects one trip with a comment from inside a popup. Three panels share the popup and each
 * handler leaves exactly one visible: Page1 holds the comment entry, Page2 asks whether to leave,
 * and Page3 asks to confirm sending. Only the Page3 confirmation calls the server. On success the
 * popup closes and the page that opened it has Success called.
 */
using lk.Core;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    /// <summary>
    /// The comment popup that rejects a trip (ComPage as a popup, laid out as ComERPopView): Page1
    /// edits the comment, Page2 asks to leave, Page3 confirms the rejection.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComPopView : Rg.Plugins.Popup.Pages.PopupPage
    {
        object missListPage;
        public string UID;

        /// <summary>listPage is the MissListPageVM or MinfoPage told of a sent rejection.</summary>
        public ComPopView(object listPage, string uid = null)
        {
            InitializeComponent();
            missListPage = listPage;
            UID = uid;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ComEntry.Focus();
        }
        /// <summary>
        /// Returning true keeps the back button from closing the popup; it shows the leave question
        /// instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Page1.IsVisible = Page3.IsVisible = false;
            Page2.IsVisible = true;
            return true;
        }
        protected override bool OnBackgroundClicked()
        {
            // A first tap outside only drops the keyboard; a later tap shows the leave question.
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
        void ComButtomClose_Clicked(object sender, EventArgs e)
        {
            // Goes back from either question to the comment entry.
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
            // false marks the answer as a rejection; ComEntry.Text goes along as the comment.
            if (await Send(false))
            {
                await Navigation.PopPopupAsync();
                // A caller that is neither of these two types is not notified.
                if (missListPage is MissListPageVM list)
                    list.Success();
                else if (missListPage is MinfoPage info)
                    info.Success();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
            }
        }
        async Task<bool> Send(bool res)
        {
            try
            {
                // Any exception from the request counts as a failed send and leads to the error
                // alert.
                return await HttpHelper.KomAns(UID, res, ComEntry.Text);
            }
            catch { return false; }
        }
    }
}
