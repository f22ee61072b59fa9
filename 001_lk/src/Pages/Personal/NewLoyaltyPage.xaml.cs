/*
 * Page code-behind that loads its XAML layout, then binds a new view model.
 */
using lk.ViewModels.MainPageMenu;
using Xamarin.Forms;

namespace lk.Pages.Personal
{
    public partial class NewLoyaltyPage : ContentPage
    {
        public NewLoyaltyPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model.
            BindingContext = new NewLoyaltyPageViewModel();
        }
    }
}
