/*
 * Search screen binding a SearchViewModel built from the given QAViewModel, focusing its search
 * bar each time the page appears.
 */
using lk.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        public SearchPage(QAViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = new SearchViewModel(viewModel);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just construction, so returning to the page refocuses
            // the field.
            searchbar.Focus();
        }
    }
}
