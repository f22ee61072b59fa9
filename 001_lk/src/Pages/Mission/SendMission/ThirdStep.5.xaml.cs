using Lottie.Forms;
using lk.Pages.PublicClasses;
using lk.Services.RequestsModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.SendMission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThirdStep : ContentPage
    {
        public ThirdStep()
        {
            // Builds the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
