/*
 * Fills a news card from an InfoNew model and makes its headline open the news link when tapped.
 */
using lk.Models;
using Xamarin.CommunityToolkit.UI.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
	public partial class NewsView : ContentView
	{

		public string Url;
		public NewsView(InfoNew model)
		{

			try {
				InitializeComponent();

				// A null NewsDate throws here, and the outer catch then leaves the remaining
				// labels and the tap unset.
				DateLabel.Text = model.NewsDate.Value.ToString("dd/M/yyyy");
				NewsHead.Text = model.NewsText;
				NewsPre.Text = model.NewsTextPre;

				TapGestureRecognizer tap = new TapGestureRecognizer();
				tap.Tapped += (s, e) => {
					try {
						// A malformed NewsUrl throws and is ignored, so the tap does nothing.
						Device.OpenUri(new System.Uri(model.NewsUrl));
					} catch (Exception )
					{

					}
				};
				NewsHead.GestureRecognizers.Add(tap);
			} catch (Exception)
			{

			}
		}

		private void btn_Clicked(object sender, EventArgs e)
		{

		}
	}
}
