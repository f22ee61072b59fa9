 /*
  * Compiled-XAML page whose bindings resolve against an ExpandAdd object it creates itself.
  */
 using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Microsoft.AppCenter.Analytics;

namespace lk.Pages.Mission.SendMission
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThirdStep : ContentPage
    {
        public ThirdStep()
        {
            InitializeComponent();
            // Each constructed page gets its own new ExpandAdd, so no binding state carries
            // between instances.
            BindingContext = new ExpandAdd();
        }
    }
}
