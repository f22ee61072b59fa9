/*
 * Builds the mission list page: gives the named layout an item template, passes that layout to its
 * view model, and swaps a toolbar icon on iOS.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissListPage : ContentPage
    {
        public MissListPage()
        {
            InitializeComponent();
            // Needs to run after InitializeComponent, which creates the named layout this call and
            // the view model both use.
            Xamarin.Forms.BindableLayout.SetItemTemplate(BindableLayout, new DataTemplate(LoadMissionItemTemplate));

            this.BindingContext = new MissListPageVM(BindableLayout);

            if (Device.RuntimePlatform == "iOS")
            {
                icon.IconImageSource = "triple_point_icon.png";
            }
        }
    }
}
