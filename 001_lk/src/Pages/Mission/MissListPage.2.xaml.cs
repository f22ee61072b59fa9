using lk.Models.Mission;
using lk.Models.OneSignal;
using lk.Services.Mission;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MissListPage : ContentPage
    {
		/// <summary>
		/// Sets no BindingContext, so every binding in the markup depends on one supplied
		/// elsewhere.
		/// </summary>
		public MissListPage ()
		{
            InitializeComponent();
        }
    }
}
