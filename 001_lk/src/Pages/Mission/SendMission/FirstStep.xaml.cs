/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.SendMission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstStep : ContentPage
    {
        public FirstStep()
        {
            // Builds the controls declared in this page's XAML.
            InitializeComponent();
        }
    }
}
