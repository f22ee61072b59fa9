/*
 * Builds the page's XAML-declared layout, then binds it to a new MessagesViewModel.
 */
using lk.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PMPage : ContentPage
    {
        public PMPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model.
            BindingContext = new MessagesViewModel();
        }
    }
}
