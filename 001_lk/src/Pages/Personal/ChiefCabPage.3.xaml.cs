using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using Plugin.Fingerprint;
using Xamarin.CommunityToolkit.Effects;
using Newtonsoft.Json;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChiefCabPage : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Code-behind for the manager page; its layout, tabs and event handler names come from
        /// ChiefCabPage.xaml.
        /// </summary>
        public ChiefCabPage()
        {
            // Must run first: it builds the XAML tree and assigns the x:Name fields.
            InitializeComponent();
            
        }
    }
}
