/*
 * Builds the notifications page from its XAML and binds it to a new PushesViewModel for each page
 * instance.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushPage : ContentPage
    {
        public PushPage()
        {
            InitializeComponent();
            BindingContext = new PushesViewModel();
        }
    }
}
