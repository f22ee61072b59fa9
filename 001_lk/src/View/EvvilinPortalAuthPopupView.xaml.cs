/*
 * Collects a username and password in a popup and hands them to the TransferEvvilinPortalPage that
 * opened it, then removes the popup. The back button, the hardware back key and a background tap
 * each pop the underlying navigation page; the first two also remove the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using lk.Pages.Personal;

namespace lk.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]         
    public partial class EvvilinPortalAuthPopupView : PopupPage
    {
        /// <summary>
        /// Page that receives the entered credentials through AuthPopup; set only by the
        /// constructor.
        /// </summary>
        TransferEvvilinPortalPage evvilinPortalPage;

        
        public EvvilinPortalAuthPopupView(TransferEvvilinPortalPage evvilinPortalPage)
        {
            InitializeComponent();
            this.evvilinPortalPage = evvilinPortalPage;            
        }
     
        async void Back_Button(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        async void Entry_Button(object sender, EventArgs e)
        {
            string username = UsernameEntry.Text;
            string password = PasswordEntry.Text;

            // Entry text is passed as is, so empty fields may arrive as null.
            evvilinPortalPage.AuthPopup(username, password);
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {                
                // The navigation is queued on the main thread because this override must return
                // synchronously.
                Device.BeginInvokeOnMainThread(async () => {
                    await Navigation.PopAsync();
                    base.OnBackButtonPressed();
                    await PopupNavigation.Instance.RemovePageAsync(this);
                });
            }
            catch (Exception) { }
            // Returning true marks the back press as handled, so only the queued steps run.
            return true;
        }
        protected override bool OnBackgroundClicked()
        {
            Close_Popup();
            // The base result decides whether the popup itself closes on the tap.
            return base.OnBackgroundClicked();
        }

        async void Close_Popup()
        {
            await Navigation.PopAsync();
            
        }
    }
}
