using lk.Class.Mission;
using lk.Helper;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.SendMission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThirdStep : ContentPage
    {
    }
}
