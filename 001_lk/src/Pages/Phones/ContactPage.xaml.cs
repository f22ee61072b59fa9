using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Phones
{
    /// <summary>
    /// The address book: searches the directory by name through NewContactPageVM.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPage : ContentPage
    {
        public ContactPage()
        {
            InitializeComponent();
            var vm = new NewContactPageVM();
            vm.OperationCompeleted += (s, e) => UnfocusButton();
            BindingContext = vm;
        }

        /// <summary>Drops the keyboard and the focus of the search field and button.</summary>
        public void UnfocusButton()
        {
            searchEntry.Unfocus();
            searchButton.Unfocus();
        }
    }
}
