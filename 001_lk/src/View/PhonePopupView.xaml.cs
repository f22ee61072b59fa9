using System.Collections.Generic;
using lk.Models;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    /// <summary>
    /// Lists the people of one directory entry who have a phone (or an e-mail); a tap dials or
    /// writes to them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhonePopupView : PopupPage
    {
        public PhonePopupView(List<PopupViewModel> list)
        {
            InitializeComponent();
            BindingContext = new PhonePopupViewModel(list);
        }
    }
}
