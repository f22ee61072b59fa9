/*
 * Shows a page bound to a new RefPageVM, whose toolbar button opens an alert with text fetched by
 * Helper.GetFile.
 */
using lk.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefPage : ContentPage
    {
        public RefPage()
        {
            InitializeComponent();

            BindingContext = new RefPageVM();
        }

        /// <summary>
        /// The handler returns void to fit the event signature, so it awaits the alert until the
        /// user dismisses it.
        /// </summary>
        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await this.DisplayAlert("Доброго времени суток!", Helper.GetFile("lk.Text.Reftext.txt"), "ОK");
        }
    }
}
