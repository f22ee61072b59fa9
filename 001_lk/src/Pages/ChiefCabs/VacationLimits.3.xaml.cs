using lk.Pages.ChiefCabs;
using lk.REST.ChiefCabs;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.Serialization.Json;

namespace lk.Pages.ChiefCabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VacationLimits : ContentPage
    {
    }
}
