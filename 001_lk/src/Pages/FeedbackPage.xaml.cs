/*
 * Lets the user choose a feedback category, type a message and send it to the server together with
 * device details. PR_Clicked sets the shared subject field and swaps the two checkbox images.
 * Button_Clicked reads subject and the text box, builds the message, sends it as a GET query and
 * closes the page when the reply contains "true". It calls Helper.Blocking with false before
 * sending and with true on every exit path.
 */
using System;
using Xamarin.Essentials;
using lk.Core;
using lk.ViewModels;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        /// <summary>
        /// This default matches the "Проблемы" button, so sending without tapping either button
        /// files the message as a problem.
        /// </summary>
        string subject = "Проблемы";
        public FeedbackPage()
        {
            InitializeComponent();
            Helper.AnalyticsAdd("Просмотр обратной связи");
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SearchPage(new QAViewModel()));
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Blocking(sender, false);
                if (string.IsNullOrEmpty(Textbox.Text))
                {
                    await DisplayAlert("", "Опишите свою проблему!", "ОK");
                    Helper.Blocking(sender, true);
                    return;
                }
                // Lines are joined with "<br>": subject "Предложения" and text "Hi" start
                // "Предложения<br>Hi<br>Phone info:<br>".
                var text = subject + "<br>" + Textbox.Text + "<br>";
                text = text + "Phone info:<br>";
                text = text + $"Model: {Xamarin.Essentials.DeviceInfo.Model}<br>";
                text = text + $"Platform: {Xamarin.Essentials.DeviceInfo.Platform.ToString()}<br>";
                text = text + $"Version: {Xamarin.Essentials.DeviceInfo.Version?.ToString()}<br>";

                // EscapeDataString keeps the tags, spaces and Cyrillic text intact inside the
                // query string.
                var result = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/Feedback?text=" + Uri.EscapeDataString(text));
                // Any response body containing "true" counts as success.
                if (result.Contains("true"))
                {
                    Helper.AnalyticsAdd("Обратная связь", new Dictionary<string, string>() { { "Тип", subject }, { "Дата", DateTime.Now.ToShortDateString() } });
                    await DisplayAlert("", "Заявка отправлена", "ОK");
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert("Ошибка", "Попробуйте позднее", "ОK");
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка", ex.Message, "ОK");
            }
            // Runs after the success, error-reply and exception paths alike.
            Helper.Blocking(sender, true);
        }

        void PR_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any button whose text is not exactly "Проблемы" selects "Предложения".
                var problems = ((Button)sender).Text == "Проблемы"; 
                problem.Image = problems ? "checkon.png" : "checkoff.png";
                idea.Image = problems ? "checkoff.png" : "checkon.png";
                subject = problems ? "Проблемы" : "Предложения";
            }
            catch (Exception)
            {
            }
        }
    }
}
