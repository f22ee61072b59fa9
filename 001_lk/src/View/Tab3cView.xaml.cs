/*
 * Builds one row of a three-column order display. The constructor colours the Name, Count and Info
 * labels lighter grey for a header row and darker grey otherwise. It then fills them from either
 * an OrderInfo or a Tab3r.
 */
namespace lk.View
{
    using lk.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tab3cView : ContentView
    {
        public Tab3cView(object row, bool isHeader = false)
        {
            // This must run before the label assignments, because it creates the named labels the
            // rest of the constructor uses.
            this.InitializeComponent();
            if (isHeader)
            {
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

            if (row is OrderInfo)
            {
                OrderInfo orderInfo = (OrderInfo)row;
                this.Name.Text = orderInfo.Name;
                // The piece suffix is appended here, so an OCount of 3 shows as "3 шт.".
                this.Count.Text = orderInfo.OCount + " шт.";
                this.Info.Text = orderInfo.Dinfo;
            }
            else
            {
                // Anything that is not an OrderInfo lands here, so another type throws
                // InvalidCastException and a null row throws NullReferenceException on the next
                // line.
                Tab3r tab3r = (Tab3r)row;
                this.Name.Text = tab3r.Name;
                // Unlike the OrderInfo branch, Count is shown with no suffix added.
                this.Count.Text = tab3r.Count;
                this.Info.Text = tab3r.Info;
            }
        }
    }
}
