/*
 * Shows a popup prefilled with a file name. Confirming passes the edited name, with spaces turned
 * into underscores, to the caller's callback and then closes the popup. Cancelling closes it
 * without calling back.
 */
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.View
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class RenameFileView : PopupPage
    {
        public delegate void CallBackFunction(string newName);

        CallBackFunction callBackFunction;

        public RenameFileView(string oldName, CallBackFunction callBackFunction)
        {
            InitializeComponent();
            this.callBackFunction = callBackFunction;

            NameFile.Text = oldName;
            NameFile.Focus();
        }

        private async void ButtomOK_Clicked(object sender, EventArgs e)
        {
            // For example, "my report.pdf" reaches the callback as "my_report.pdf". The callback
            // runs before the popup is removed.
            callBackFunction(NameFile.Text.Replace(" ","_"));
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void ButtomExit_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
