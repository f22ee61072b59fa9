using System;
using System.Linq;
using System.Threading.Tasks;
using lk.Core;
using lk.Pages.Personal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    /// <summary>
    /// Payslip months, behind the individual password. tabNumber is null for the user's own
    /// payslips, or the employee's number when a manager opens it from the chief's cabinet.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RaschPage : ContentPage
    {
        readonly string tabNumber;
        bool isFirstTime = true;

        public RaschPage(string tabNumber)
        {
            InitializeComponent();
            this.tabNumber = tabNumber;
            months.ItemsSource = Enumerable.Range(0, 12).Select(i => DateTime.Today.AddMonths(-i)).ToList();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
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
            months.IsVisible = true;
            return Task.CompletedTask;
        }

        async void Month_Tapped(object sender, ItemTappedEventArgs e) =>
            await Navigation.PushAsync(new RasViewPage(tabNumber != null, ((DateTime)e.Item).ToString("yyyy-MM-01"), tabNumber));
    }
}
