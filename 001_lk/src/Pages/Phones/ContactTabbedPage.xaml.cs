/*
 * Builds a two-tab page holding a PhonePage and a ContactPage, with the tab bar placed at the
 * bottom on Android. On other platforms the tabs are created in the constructor. On Android they
 * are added in OnAppearing after a short delay, guarded by isFirstTime. Whenever the phone tab
 * becomes the current page, the contact tab is told to unfocus its button.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Lottie.Forms;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using lk.ViewModels;
using lk.Core;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
namespace lk.Pages.Phones
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactTabbedPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Cleared once the Android tabs have been added, so later OnAppearing calls do not add a
        /// second pair.
        /// </summary>
        private bool isFirstTime = true;
        public ContactTabbedPage()
        {
            InitializeComponent();
            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
            // Non-Android platforms get their tabs immediately, while Android defers them to
            // OnAppearing.
            if (Device.RuntimePlatform != Device.Android)
            {
                PhonePage ppage = new PhonePage();
                ContactPage cpage = new ContactPage();
                ppage.Icon = "phone.png";
                cpage.Icon = "openbook.png";
                Children.Add(ppage);
                Children.Add(cpage);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // HACK - Add the tabs only once the page appears, otherwise the two tabs show up at once
            if (isFirstTime && Device.RuntimePlatform == Device.Android)
            {
                // This helps with that flickering effect when rendering new elements
                await Task.Delay(150);
                PhonePage ppage = new PhonePage();
                ContactPage cpage = new ContactPage();
                ppage.Icon = "phone.png";
                cpage.Icon = "openbook.png";
                Children.Add(ppage);
                Children.Add(cpage);
                isFirstTime = false;
            }
        }
        /// <summary>
        /// Until the Android tabs exist, Children holds no ContactPage and First throws; the empty
        /// catch swallows that along with any failure inside UnfocusButton.
        /// </summary>
        private void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            try
            {
                if (CurrentPage is PhonePage)
                {
                    var cpage = Children.First(x => x is ContactPage) as ContactPage;
                    cpage.UnfocusButton();
                }
            }
            catch { }
        }
    }
}
