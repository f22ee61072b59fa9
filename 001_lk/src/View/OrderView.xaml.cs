/*
 * Shows one order as a card with its number, date and status, enabling cancellation only when the
 * status contains "Active". The constructor stores the order id for later requests and starts Get.
 * Get loads the order's info entries in the background and fills the scroll view with them. The
 * cancel handler confirms with the user, calls the cancel endpoint and reports the result.
 */
using lk.Core;
using lk.Models;
using lk.Pages.Personal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.View
{
	public partial class OrderView : ContentView
	{
		/// <summary>
		/// Set in the constructor and used in the query string of both requests.
		/// </summary>
		public string id;
		ActRefPage aPage;
		public OrderView(Order order, ActRefPage page)
		{
			try
			{
				InitializeComponent();

				aPage = page;

				Norder.Text = id = order.Id.ToString();
				Dorder.Text = order.ODate.ToString("dd/M/yyyy");
				Sorder.Text = order.Status.ToString();

				if (order.Status.Contains("Active"))
					canbtn.IsEnabled = true;

				Get();
			}
			catch { }
		}

		async void canbtn_Clicked(object sender, EventArgs e)
		{
			try
			{

				// The button is disabled while the dialog and request run, and the last line
				// re-enables it even after a failure.
				Helper.Blocking(sender, false);
				if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", $"Отменить заказ №{id}", "Да", "Нет"))
				{
					// The response body is parsed as a JSON boolean, and only true counts as
					// success.
					var result = JsonConvert.DeserializeObject<bool>(await HttpHelper.Get($@"{Glob.APP_PATH}/api/Content/СancelOrders?orderid={id}"));
					if (result == true)
					{
						Helper.AnalyticsAdd("Отмена заказа справки", new Dictionary<string, string>() { { "Status", "Успешно" } });

						await Application.Current.MainPage.DisplayAlert("", $"Заявка №{id} отменена.", "OK");
					}
					else
						await Application.Current.MainPage.DisplayAlert("", "Не удалось отменить заказ попробуйте позднее.", "OK");
				}
			}
			catch (Exception) { }
			Helper.Blocking(sender, true);
		}

		void Get()
		{
			try
			{
				Task.Run(async () =>
				{
					StackLayout stackLayout = new StackLayout
					{
						Spacing = 0,
						HorizontalOptions = LayoutOptions.FillAndExpand
					};
					var data = JsonConvert.DeserializeObject<List<OrderInfo>>(await HttpHelper.Get($@"{Glob.APP_PATH}/api/Content/GetOrdersInfo?orderid={id}"));
					if (data.Count == 0)
					{
						// With no entries, the scroll view keeps whatever content it already had.
						return;
					}
					// Reverses the server's order before the entries are added as RefView rows.
					data.Reverse();
					foreach (var item in data)
					{
						stackLayout.Children.Add(new RefView(item));
					}

					// The controls are built off the UI thread, but the scroll view's Content must
					// be assigned on the main thread.
					Device.BeginInvokeOnMainThread(() => MainscrollView.Content = stackLayout);
				});
			}
			catch { }
		}
	}
}
