/*
 * Hosts a messages tab and a notifications tab. The pages are created and added only on the first
 * appearance, after a 150 ms pause, and the title follows whichever tab is current.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PMTabbedPage : Xamarin.Forms.TabbedPage
    {
        private bool isFirstTime = true;

        public PMTabbedPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
                 
           if (isFirstTime)
            {
                try
                {
                    await Task.Delay(150);
                    var pmpage = new PMPage();
                    var ntpage = new PushPage();
                    pmpage.Icon = "tabmessage.png";
                    ntpage.Icon = "tabnotification.png";
                    Children.Add(pmpage);
                    Children.Add(ntpage);
                    // Set only after both children are added, so a failure leads to another
                    // attempt on the next appearance.
                    isFirstTime = false;
                }
                catch (Exception)
                {
                }
            }
        }

        private void TabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // Any tab other than PMPage, here the PushPage, gets the notifications title.
            if (CurrentPage is Pages.Personal.PMPage)
                Title = "Сообщения";
            else
                Title = "Уведомления";
        }
    }
}
