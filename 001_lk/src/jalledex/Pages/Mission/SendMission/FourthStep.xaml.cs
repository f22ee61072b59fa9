namespace jalledex.Pages.Mission.SendMission
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FourthStep : Xamarin.Forms.ContentPage
    {
        public FourthStep()
        {
            // Builds the centred label from FourthStep.xaml; without it the page stays blank.
            InitializeComponent();
        }
    }
}
