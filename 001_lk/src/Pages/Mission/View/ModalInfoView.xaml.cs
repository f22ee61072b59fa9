/*
 * Popup dialog that shows a message with two buttons and reports the user's choice through a
 * callback, passing back the file model and path it was given, then closes the topmost popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
namespace lk.Pages.Mission.View;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ModalInfoView : PopupPage
{
    // определяем новый делегат
    public delegate void CallBackFunction(bool isDownload, Models.FileUploadUModel fileModel, string filePath);

    /// <summary>
    /// Called by both buttons, so it must be set for either click to work.
    /// </summary>
    private CallBackFunction callBackFunction;
    private Models.FileUploadUModel fileModel;
    private string             filePath;
    
    public ModalInfoView(string TitleText, string BodyText, string ButtomOKText, string ButtomExitText,
        Models.FileUploadUModel fileModel, string filePath, CallBackFunction callBackFunction)
    {
        InitializeComponent();
        this.callBackFunction      = callBackFunction;
        LoyaltyName.Text       = BodyText;
        ButtomOK.Text          = ButtomOKText;
        ButtomExit.Text        = ButtomExitText;
        this.fileModel         = fileModel;
        this.filePath          = filePath;
    }

    private async void ButtomOK_Clicked(object sender, EventArgs e)
    {
        // OK passes true; the callback runs before the popup is removed.
        callBackFunction(true, fileModel, filePath);
        await PopupNavigation.Instance.PopAsync();
    }

    private async void ButtomExit_Clicked(object sender, EventArgs e)
    {
        // Exit passes false with the same file model and path.
        callBackFunction(false, fileModel, filePath);
        await PopupNavigation.Instance.PopAsync();
    }
}
