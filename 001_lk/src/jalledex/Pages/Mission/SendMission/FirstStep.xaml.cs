using jalledex.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalledex.Pages.Mission.SendMission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstStep : ContentPage
    {
        public FirstStep()
        {
            // Builds the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
