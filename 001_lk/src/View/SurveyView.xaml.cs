/*
 * Shows one survey's date, name and description as a card; tapping its web content pushes a
 * survey-passing page for the survey's link and status.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Fingerprint;

using lk.Models;

namespace lk.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SurveyView : ContentView
	{
        public string Url;

        /// <summary>
        /// Static, so one pending navigation from any card blocks taps on all cards; each new card
        /// resets it to true.
        /// </summary>
        private static bool active = true;

		public SurveyView (SurveysListModel model, SurveysStatus modelStatus)
		{
			active = true;
			try
			{
				// Визуализируем опросник
				InitializeComponent ();

				DateLabel.Text = model.DateActive.ToString("dd/M/yyyy HH:mm:ss");
				NameLabel.Text = model.Name;
				DetailsLabel.Text = model.Description;

				TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += async (s, e) => {
					try
					{
						if (active == true)
						{
							// Cleared before awaiting the push so repeat taps during navigation
							// are ignored.
							active = false;
							await this.Navigation.PushAsync(new lk.Pages.SurveyPassingPage(model.Link, modelStatus));
							active = true;
						}
					}
					catch (Exception ex){}
				};
				WebContentView.GestureRecognizers.Add(tapGestureRecognizer);
			}
			catch(Exception exc) {  }
	    }

        async void ThroughButton_Clicked(object sender, EventArgs e){}
    }
}
