namespace lk.View
{
    using lk.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tab3cView : ContentView
    {
        public Tab3cView(object oi, bool isName = false)
        {
            // Must run first, because the Name, Count and Info labels are null until the XAML is
            // loaded.
            this.InitializeComponent();
            if (isName)
            {
                // This is the same grey as the separator line.
                this.Name.TextColor = Color.FromHex("#b3b3b3");
                this.Count.TextColor = Color.FromHex("#b3b3b3");
                this.Info.TextColor = Color.FromHex("#b3b3b3");
            }
            else
            {
                this.Name.TextColor = Color.FromHex("#777777");
                this.Count.TextColor = Color.FromHex("#777777");
                this.Info.TextColor = Color.FromHex("#777777");
            }

            if (oi is OrderInfo)
            {
                OrderInfo o = (OrderInfo)oi;
                this.Name.Text = o.Name;
                this.Count.Text = o.OCount + " шт.";
                this.Info.Text = o.Dinfo;
            }
            else
            {
                // Anything that is not an OrderInfo lands here, so another type throws
                // InvalidCastException and a null oi throws NullReferenceException on the next
                // line.
                Tab3r o = (Tab3r)oi;
                this.Name.Text = o.Name;
                // Tab3r supplies Count as finished text, so no unit is appended.
                this.Count.Text = o.Count;
                this.Info.Text = o.Info;
            }
        }
    }
}
