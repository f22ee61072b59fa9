/*
 * Shows an order's details as HTML that HttpHelper.ERInfo builds from the order's UID, titled with
 * the order number.
 */
using lk.Core;
using lk.Models;
using lk.Renderers;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;

namespace lk.Pages.Mission.ExpenseReport.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EROrderInfoPage : ContentPage
    {
        public MissOrder model;
        public EROrderInfoPage(MissOrder model)
        {
            InitializeComponent();
            this.model = model;
            Title = model.Number;
            GetData();
        }

        
        /// <summary>
        /// Started from the constructor without being awaited, and errors are silently ignored.
        /// </summary>
        async Task GetData()
        {
            try
            {
                ActInd.IsVisible = true;
                wv.Source = new HtmlWebViewSource { Html = await HttpHelper.ERInfo(model.UID) };
                ActInd.IsVisible = false;
            }
            catch (Exception) { }
        }
    }
}
