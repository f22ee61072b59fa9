/*
 * Popup that holds the chat bot page given at construction; its click handler asks that page to
 * call support, then closes itself.
 */
using Rg.Plugins.Popup.Extensions;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Pages;

namespace lk.View
{   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatConnConsultantPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        ChatBotPage _chPage;
        public ChatConnConsultantPopupView(ChatBotPage chPage)
        {
            InitializeComponent();
            _chPage = chPage;
        }
        async void ConnWSup_Clicked(object sender, EventArgs e)
        {
            _chPage.CallSupport();
            // PopPopupAsync comes from the Rg.Plugins.Popup extensions imported above and removes
            // this popup from the popup stack.
            await Navigation.PopPopupAsync();
        }
    }

   
}
