/*
 * Code-behind for a XAML page that builds its compiled UI and binds it to a fresh
 * NewVacmainPageVM.
 */
using Newtonsoft.Json;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewVacmainPage : ContentPage
    {


        public NewVacmainPage()
        {
            InitializeComponent();
            // Each page instance creates its own view model for its XAML bindings to read.
            BindingContext = new NewVacmainPageVM();
        }
    }
}
