/*
 * Shows a page whose XAML bindings read from a view model built around the loyalty list passed to
 * the constructor.
 */
using lk.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoyaltyMap : ContentPage
    {
        public LoyaltyMap(List<Loyalty> loyalties)
        {
            InitializeComponent();

            BindingContext = new LoyaltyMapViewModel(loyalties);
        }
    }
}
