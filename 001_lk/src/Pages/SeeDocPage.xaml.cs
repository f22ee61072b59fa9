/*
 * Page code-behind whose two click handlers each push another page onto the navigation stack, with
 * a Helper.Blocking call on the clicked control before the push and a second one after it.
 */
using lk.Core;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeeDocPage : ContentPage
    {
        public SeeDocPage()
        {
            InitializeComponent();
        }
        private async void rasbtn_Clicked(object sender, System.EventArgs e)
        {
            Helper.Blocking(sender);
            await Navigation.PushAsync(new RaschPage(null));
            // This runs only once PushAsync has completed, and unlike the first call it passes
            // true.
            Helper.Blocking(sender, true);
        }
        private async void ndflbtn_Clicked(object sender, System.EventArgs e)
        {
            Helper.Blocking(sender);
            await Navigation.PushAsync(new NdflPage());
            Helper.Blocking(sender, true);
        }
    }
}
