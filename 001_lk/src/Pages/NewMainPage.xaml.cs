/*
 * Defines a Xamarin.Forms page that builds its compiled XAML layout, then binds it to a fresh view
 * model.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.NetworkInformation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewMainPage : ContentPage
    {
        public NewMainPage()
        {
            InitializeComponent();

            // Each page instance gets its own view model, and the page's XAML bindings read from
            // it.
            BindingContext = new NewMainPageViewModel();
        }
    }
}
