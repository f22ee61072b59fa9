using lk.Models;
using lk.Business;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.ChiefCabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VacationLimits : ContentPage
    {
    }
}
