/*
 * Shows a loyalty item as a button labelled with the first non-empty line of its name; tapping it
 * pushes a popup built from the stored item.
 */
using lk.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoyaltyView : ContentView
    {
        LoyaltyItem LoyaltyItem;
        public LoyaltyView(LoyaltyItem loyaltyItem)
        {
            InitializeComponent();
            LoyaltyItem = loyaltyItem;

            var lines = loyaltyItem.name.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // A name with no text between newlines gives no lines, so the label falls back to
            // empty.
            ItemBtn.Text = lines.Count() > 0 ? lines[0] : "";
        }

        async void ItemBtn_Clicked(object sender, EventArgs e)
        {
            // Skipping the push while any popup is open keeps repeated taps from stacking popups.
            if (PopupNavigation.Instance.PopupStack.Count == 0)
                await PopupNavigation.Instance.PushAsync(new LoyaltyPopupView(LoyaltyItem), true);
        }
    }
}
