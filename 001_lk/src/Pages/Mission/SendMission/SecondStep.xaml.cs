/*
 * A Xamarin.Forms page whose layout comes entirely from its compiled XAML markup.
 */
using Lottie.Forms;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.SendMission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecondStep : ContentPage
    {
        public SecondStep()
        {
            // Builds the XAML-defined controls; named elements are null before this call.
            InitializeComponent();
        }
    }
}
