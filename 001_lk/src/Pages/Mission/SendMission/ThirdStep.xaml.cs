 using Xamarin.Forms;
using Xamarin.Forms.Xaml;
 using Xamarin.CommunityToolkit.Extensions;
 using lk.Pages.Mission.LookMission;
using Rg.Plugins.Popup.Extensions;
using lk.Other.Model;
using Microsoft.AppCenter.Analytics;

namespace lk.Pages.Mission.SendMission
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThirdStep : ContentPage
    {
        public ThirdStep()
        {
            InitializeComponent();
            // Each new page binds to its own fresh object, so earlier entries never carry over.
            BindingContext = new ExpandAdd();
        }
    }
}
