using lk.Base.Extensions;
using lk.Base.Resources;
using lk.Base.ViewModels;
using lk.Services;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.ChiefCabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VacationLimits : ContentPage
    {
    }
}
