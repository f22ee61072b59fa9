using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefView : ContentView
    {
        /// <summary>
        /// Any exception from building the view or reading o is swallowed, leaving the card partly
        /// filled.
        /// </summary>
        public RefView(Models.OrderInfo o)
        {
            try
            {
                InitializeComponent();
                Name.Text      = o.Name;
                Info.Text      = o.Dinfo;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
