/*
 * Shows an HTML string in a web view on a modal page and sends tel: links to the phone dialer
 * instead of loading them. It also resizes a grid row when the main page switches between portrait
 * and landscape, and pops the modal from a button.
 */
using lk.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage
    {
        /// <summary>
        /// Last size seen by OnSizeAllocated. Starting at zero means the first real allocation
        /// always applies the layout.
        /// </summary>
        double width = 0;
        double height = 0;
        public WebPage(string html)
        {
            InitializeComponent();

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.Html = html;
            WebContent.Source = htmlSource;
            WebContent.Navigating += (s, e) =>
            {
                // Only tel: links are intercepted; every other URL navigates normally.
                if (e.Url.StartsWith("tel:"))
                {
                    try
                    {
                        Xamarin.Essentials.PhoneDialer.Open(e.Url.Substring("tel:", StringComparison.Ordinal));
                    }
                    catch (Exception)
                    {
                        DisplayAlert("Ошибка", "Не удалось набрать номер", "ОK");
                    }
                    // Cancelling stops the web view from loading the tel: URL, whether or not
                    // dialing succeeded.
                    e.Cancel = true;
                    return;
                }
            };
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                // Orientation is judged from the main page's size, not this page's. Portrait gives
                // the row 21 star units and landscape gives it 12; on iOS, the 20-unit spacer is
                // shown only in portrait.
                if (Application.Current.MainPage.Width < Application.Current.MainPage.Height)
                {
                    GridRow.Height = new GridLength(21, GridUnitType.Star);
                    if(Device.RuntimePlatform == Device.iOS)
                        iOSHeight.Height = 20;
                }
                else
                {
                    GridRow.Height = new GridLength(12, GridUnitType.Star);
                    if(Device.RuntimePlatform == Device.iOS)
                        iOSHeight.Height = 0;
                }
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // Helper.Blocking is called with false before the awaited unanimated pop and with true
            // after it, bracketing the navigation.
            Helper.Blocking(sender, false);
            await Navigation.PopModalAsync(false);
            Helper.Blocking(sender, true);
        }
    }
}
