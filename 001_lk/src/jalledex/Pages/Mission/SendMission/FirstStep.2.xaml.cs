namespace jalledex.Pages.Mission.SendMission
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class FirstStep : Xamarin.Forms.ContentPage
    {
    }
}
