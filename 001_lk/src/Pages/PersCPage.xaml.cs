/*
 * Defines a Xamarin.Forms page that is built from compiled XAML and bound to its own view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersCPage : ContentPage
    {
        public PersCPage()
        {
            InitializeComponent();
            // A new view model is created for each page, so page instances never share binding
            // state.
            BindingContext = new PersCPageViewModel();
        }
    }
}
