/*
 * Popup menu that forwards each of its two choices to the list view model given to its
 * constructor, then closes itself, so the chosen action runs before the popup leaves the
 * navigation stack.
 */
using lk.Pages.Mission;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolbaritemPopupView : PopupPage
    {
        /// <summary>
        /// Set only by the constructor; both click handlers call it without a null check, so
        /// callers must pass a real view model.
        /// </summary>
        MissListPageVM missListPageVM = null;
        public ToolbaritemPopupView(MissListPageVM missListPageVM)
        {
            InitializeComponent();
            this.missListPageVM = missListPageVM;
        }

        async void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            missListPageVM.SelectMode();
            // The true argument animates the dismissal.
            await Navigation.PopPopupAsync(true);
        }

        async void ToolbarItemAll_Clicked(object sender, System.EventArgs e)
        {
            missListPageVM.SelectAll();
            await Navigation.PopPopupAsync(true);
        }
    }
}
