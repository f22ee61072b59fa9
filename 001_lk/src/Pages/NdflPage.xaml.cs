/*
 * Shows the tax-certificate years only after the individual password. On first appearance it
 * either reveals the list at once when Glob.SecPass is set, or pushes PassPage, which later calls
 * OnPasswordAccepted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using lk.Core;
using lk.Pages.Personal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    /// <summary>The 2-NDFL years, behind the individual password.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NdflPage : ContentPage
    {
        bool isFirstTime = true;

        public NdflPage()
        {
            InitializeComponent();
            // Offers the current year and the two before it as strings, for example Y, Y-1 and
            // Y-2; NdflViewPage receives the tapped string.
            years.ItemsSource = Enumerable.Range(0, 3).Select(i => (DateTime.Today.Year - i).ToString()).ToList();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Returning from PassPage fires OnAppearing again; the flag stops a second password
            // prompt.
            if (isFirstTime)
            {
                isFirstTime = false;
                if (Glob.SecPass)
                    OnPasswordAccepted();
                else
                    PassBtn_Clicked(passBtn, EventArgs.Empty);
            }
        }

        async void PassBtn_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new PassPage(this));

        /// <summary>Called by PassPage once the individual password is accepted.</summary>
        public Task OnPasswordAccepted()
        {
            passBtn.IsVisible = false;
            years.IsVisible = true;
            return Task.CompletedTask;
        }

        async void Year_Tapped(object sender, ItemTappedEventArgs e) => await Navigation.PushAsync(new NdflViewPage((string)e.Item));
    }
}
