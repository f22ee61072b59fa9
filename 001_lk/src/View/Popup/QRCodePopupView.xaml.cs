/*
 * Shows a popup page bound to a barcode string and reports its lifecycle through MessagingCenter:
 * the view model's constructor sends an opened message, back-button and background taps send a
 * closed message, and disappearing clears the shared Glob.IsQROpened flag.
 */
using lk.Core;
using Rg.Plugins.Popup.Pages;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRCodePopupView : PopupPage
    {
        public QRCodePopupView(string barcodeValue)
        {
            InitializeComponent();

            // Creating the view model is what sends the opened message, so it is sent once for
            // each popup built.
            BindingContext = new ViewModelBarcode(barcodeValue);
        }

        protected override void OnDisappearing()
        {
            // Runs on every dismissal, including ones that send no closed message, so the flag is
            // cleared however the popup leaves.
            Glob.IsQROpened = false;
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send((App)Application.Current, "OnQRCodePopupClosed");
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            MessagingCenter.Send((App)Application.Current, "OnQRCodePopupClosed");
            return base.OnBackgroundClicked();
        }
    }

    public class ViewModelBarcode : INotifyPropertyChanged
    {
        public string BarcodeValue { get; set; }

        public ViewModelBarcode(string barcodeValue)
        {
            MessagingCenter.Send((App)Application.Current, "OnQRCodePopupOpened");

            BarcodeValue = barcodeValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BarcodeValue"));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
