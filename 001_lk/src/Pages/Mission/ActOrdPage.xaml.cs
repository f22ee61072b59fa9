/*
 * Builds the page from its compiled XAML and binds it to its own view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActOrdPage : ContentPage
    {
        public ActOrdPage()
        {
            InitializeComponent();

            // Each page instance creates a new view model.
            BindingContext = new ActOrdPageVM();
        }
    }
}
