/*
 * Builds a page whose binding context is a DocumetVM made from the given Guid and Number, and
 * shows that Number in brackets in the title.
 */
using System;
using lk.Models;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using lk.View;
using lk.Converters;

namespace lk.Pages.Mission.ExpenseReport.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumetPage : ContentPage
    {
        String Guid;
        public DocumetPage(String Guid, String Number)
        {
            InitializeComponent();
            this.Guid = Guid;
            // The view model also gets this page itself as its third argument.
            BindingContext = new DocumetVM(Guid, Number, this);
            Title = "Документы(" + Number + ")";
        }
    }
}
