using lk.Controls;
using lk.Core;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace lk.Pages
{
    public partial class PersCPage : ContentPage
    {

    }
}
