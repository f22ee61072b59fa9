/*
 * Builds the page from its compiled XAML, logs a view event with Helper.AnalyticsAdd, then binds a
 * fresh PhonePageViewModel as its data source.
 */
using lk.Core;
using lk.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Phones
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhonePage : ContentPage
    {
        public PhonePage()
        {
            InitializeComponent();
            Helper.AnalyticsAdd("Просмотр полезных контактов", null);
            this.BindingContext = new PhonePageViewModel();
        }
    }
}
