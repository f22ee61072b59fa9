/*
 * Content page whose compiled XAML view binds to a ConfirmPageVM built from the BCCaseType lines
 * passed in.
 */
using lk.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPage : ContentPage
    {
        public ConfirmPage(List<BCCaseType> lines)
        {
            InitializeComponent();
            // Set after InitializeComponent so the loaded XAML bindings attach to this view model.
            BindingContext = new ConfirmPageVM(lines);
        }
    }
}
