using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefView : ContentView
    {
        /// <summary>
        /// Any exception from building the view or reading orderInfo is swallowed, leaving the card
        /// partly filled.
        /// </summary>
        public RefView(Models.OrderInfo orderInfo)
        {
            try
            {
                InitializeComponent();
                Name.Text      = orderInfo.Name;
                Info.Text      = orderInfo.Dinfo;
            }
            catch (System.Exception)
            {
            }
        }
    }
}
