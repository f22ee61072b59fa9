/*
 * Shows a payroll slip page that fetches the slip for a date and personnel number, decrypts it and
 * fills two tables plus bound fields from the result. The constructor sets the titles by audience
 * and starts Load without awaiting it. Load stores a hash of the person's name fields in _hash.
 * The toolbar handler later sends _hash with the stored date to request the slip by email. Every
 * failure path in Load goes through ErrBack, which shows an alert and pops the page.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Core;
using lk.Models;
using System.Collections.Generic;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RasViewPage : ContentPage
    {
        /// <summary>
        /// When forChief is true, the toolbar items are cleared, so the email action is not
        /// offered. Otherwise the toolbar is enabled.
        /// </summary>
        public RasViewPage(bool forChief, string date, string tabNum)
        {
            InitializeComponent();
            if (forChief)
            {
                ToolbarItems.Clear();
                Title = "Справка по зарплате";
                labelRas.Text = "Справка по з/п за";
            }
            else
            {
                Title = "Расчётный лист";
                toolBar.IsEnabled = true;
                labelRas.Text = "Расчётный лист за";
            }
            // The date is kept for the email request, which runs after construction.
            _date = date;
            Load(date, tabNum);
        }

        public string _date;
        public string _hash;

        private async void Load(string date, string tabNum)
        {
            try
            {
                var responseString = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetRash?date=" + date + "&tabNum=" + tabNum + "&ver=" + VersionTracking.CurrentVersion);
                
                // A response containing "null" anywhere, or the error word, counts as no data. The
                // raw text is passed to ErrBack only in the error-word case, so ErrBack can show
                // the server's message.
                if (responseString.Contains("null") | responseString.Contains("Ошибка"))
                {
                    if (responseString.Contains("Ошибка"))
                    {
                        ErrBack(date, responseString);
                    }
                    else
                    {
                        ErrBack(date);
                    }
                    return;
                }
                // The body is a JSON string literal holding Base64 AES ciphertext. It is decrypted
                // with Glob.Pass and the salt from CryptoHelper.sao, then parsed as a Rash.
                var encrypted = Convert.FromBase64String(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(responseString));
                var sao = Convert.FromBase64String(CryptoHelper.sao);
                var decrypted = CryptoHelper.DecryptAes(encrypted, Glob.Pass, sao);
                var model = Newtonsoft.Json.JsonConvert.DeserializeObject<Rash>(decrypted);
                if (model != null && !string.IsNullOrEmpty(model.Fio))
                {
                    // Until this line runs, _hash is null, so an email request sent earlier
                    // carries an empty hash value.
                    _hash = CryptoHelper.GetHash(model.Fio + model.Kvd);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Each table gets a header row (flag true) first, then one row per item.
                        // The deduction table's header has no hours column.
                        stNas.Children.Add(new View.Tab3cView(new Tab3r { Name = "Наименование", Count = "Часы", Info = "Сумма" }, true));
                        foreach (var item in model.Nash)
                        {
                            stNas.Children.Add(new View.Tab3cView(item, false));
                        }
                        stYder.Children.Add(new View.Tab3cView(new Tab3r { Name = "Наименование", Info = "Сумма" }, true));
                        foreach (var item in model.Yder)
                        {
                            stYder.Children.Add(new View.Tab3cView(item, false));
                        }
                        BindingContext = model;
                        // A hyphen in TabN relabels three sections as payment titles: advance,
                        // salary and inter-period payment.
                        if (model.TabN.Contains("-"))
                        {
                            bolntitle.Text = "Выплата аванса";
                            sredtitle.Text = "Выплата зарплаты";
                            otptitle.Text = "Выплата в межрасчетный период";
                        }
                        // The loading indicator stays visible until the content has been filled.
                        ActInd.IsVisible = false;
                        Rcontent.IsVisible = true;
                    });
                    Core.Helper.AnalyticsAdd("Просмотр Расчеток", new Dictionary<string, string>() { { "Успешно", date } });
                }
                else
                {
                    ErrBack(date);
                }
            }
            catch (Exception)
            {
                // A failure here is logged, reported and the page closed, as ErrBack does.
                ErrBack(date);
            }
        }
        /// <summary>
        /// Only text containing the error word followed by a colon is treated as a JSON-encoded
        /// server message, and only the part after that marker is shown. Other text, including the
        /// default, is logged to analytics and shown as is. Exceptions are swallowed.
        /// </summary>
        public async void ErrBack(string date, string text = "Не удалось получить данные попробуйте позднее.")
        {
            try
            {
                if (text.Contains("Ошибка:"))
                {
                    text = JsonConvert.DeserializeObject<string>(text);
                    await DisplayAlert("", StringHelper.Substring(text, "Ошибка:", StringComparison.Ordinal).Trim(), "ОK");
                }
                else
                {
                    Core.Helper.AnalyticsAdd("Просмотр Расчеток", new Dictionary<string, string>() { { "Ошибка", date } });
                    await DisplayAlert("Ошибка", text, "ОK");
                }
                // The page is popped after the alert is dismissed, so the user returns to the
                // previous page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                });
            }
            catch (Exception)
            { }
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                var confirmed = await Application.Current.MainPage.DisplayAlert("Подтвердить действие",
                    "Вы действительно хотите отправить расчетный лист на почту?",
                    "Да",
                    "Нет");
                if (confirmed)
                {
                    // The reply is a JSON string, and any reply containing "True" counts as sent.
                    // Any other reply text is shown as the error message.
                    var reply = await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetRashPdf?date=" + _date + "&hash=" + _hash);
                    reply = JsonConvert.DeserializeObject<string>(reply);

                    if (reply.Contains("True"))
                    {
                        await DisplayAlert("", "Отправлено", "Ok");
                        Core.Helper.AnalyticsAdd("Отправка расчетки на почту", new Dictionary<string, string>() { { "Дата", _date } });
                    }
                    else
                        await DisplayAlert("Ошибка", reply, "Ok");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Ошибка", "Попробуйте позднее", "Ok");
            }
        }
    }
}
