/*
 * Loads and shows one employee's vacation limits. The constructor sets the row templates, shows
 * the header area only when a tab number is given, and starts Load without awaiting it. Load runs
 * two requests in parallel: birth date and avatar (only with a tab number) and the limits for a
 * date, which defaults to today. It binds the model on the main thread. Every failure goes through
 * Close, which shows one alert and pops the page, and EndLoad reveals the content only when the
 * model has a usable Fio.
 */
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.ChiefCabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VacationLimits : ContentPage
    {
        private string tabNumber;
        /// <summary>
        /// When null or empty, Load replaces this with today's date formatted yyyy-MM-dd before
        /// building the limits request.
        /// </summary>
        private string date;
        public VacationPageModel VacationPageModels { get; set; }
        public string Fio { get; set; }

        public VacationLimits(string date = null, string tabNumber = null)
        {
            InitializeComponent();
            // The three vacation row containers share LimitRowTemplate, while the type rows use
            // their own template.
            BindableLayout.SetItemTemplate(VacationTypesRows, LimitsItemTemplate);
            BindableLayout.SetItemTemplate(FirstVacationRows, LimitRowTemplate);
            BindableLayout.SetItemTemplate(SecondVacationRows, LimitRowTemplate);
            BindableLayout.SetItemTemplate(ThirdVacationRows, LimitRowTemplate);
            this.date = date;
            this.tabNumber = tabNumber;
            // With no tab number the limits request omits TabNum and no birth date request is
            // made, so this header area stays hidden.
            if (tabNumber == null)
            {
                hiderStackLayout.IsVisible = false;
            }
            else
            {
                hiderStackLayout.IsVisible = true;
            }

            // Load is async void, so the constructor returns before any data arrives; Load catches
            // its own exceptions.
            Load();
        }

        private async void Load()
        {
            // Starts as an empty object rather than null, so the avatar step below still runs with
            // no tab number and falls back to avatar.jpg.
            BDateNLink bDateNLink = new BDateNLink();

            try
            {
                Helper.AnalyticsAdd("Просмотр остатков отпусков сотрудника");
                // Both lambdas run on the thread pool, so UI work inside them goes through the
                // main thread; awaiting WhenAll rethrows a task's exception into the catch below.
                await Task.WhenAll(new List<Task>
                {
                    Task.Run(async () =>
                    {
                        if (tabNumber != null)
                        {
                            var result = await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetBDate?tabNumber=" + tabNumber);
                            if (!String.IsNullOrEmpty(result))
                            {
                                bDateNLink = JsonConvert.DeserializeObject<BDateNLink>(result);
                            }
                        }
                    }),
                    Task.Run(async () =>
                    {
                        if (String.IsNullOrEmpty(date))
                        {
                            date = DateTime.Today.ToString("yyyy-MM-dd");
                        }
                        var result = String.Empty;
                        if (tabNumber == null)
                        {
                            result = await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetInfoLimits?date=" + date);
                        }
                        else
                        {
                            result = await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetInfoLimits?date=" + date + "&TabNum=" + tabNumber);
                        }
                        VacationPageModels = JsonConvert.DeserializeObject<VacationPageModel>(result);

                        // Because of the else-if, the narrow-screen tip is skipped when access is
                        // refused.
                        if (VacationPageModels.Fio == "NOTALLOWED")
                        {
                            await Close("Сервис недоступен");
                        }
                        else if (Application.Current.MainPage.Width < 355)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Совет",
                                    "Если информация не помещается в пространство экрана, то поверните телефон в горизонтальную ориентацию",
                                    "Ок");
                            });
                        }
                        // Close does not end this lambda, so the binding below still runs; later
                        // Close calls become no-ops through _closing.
                        if (string.IsNullOrEmpty(VacationPageModels.Fio))
                        {
                            await Close("Не удалось получить данные.");
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            BindingContext = VacationPageModels;
                        });
                    }),
                });
                if (VacationPageModels == null)
                {
                    await Close("Не удалось получить данные.");
                }
            }
            catch (Exception e)
            {
                await Close(e.Message);
            }

            // Deserializing the JSON literal null yields null, hence this guard.
            if (bDateNLink != null)
            {
                if (!String.IsNullOrEmpty(bDateNLink.BirthDay))
                {
                    BDateLabel.Text = bDateNLink.BirthDay;
                }

                if (String.IsNullOrEmpty(bDateNLink.LinkAvatar))
                {
                    avatar.Source = "avatar.jpg";
                }
                else
                {
                    avatar.Source = bDateNLink.LinkAvatar;
                }
            }

            // The same conditions are checked again because earlier Close calls, including the one
            // in catch, do not return from Load.
            if (VacationPageModels != null &&
                  !string.IsNullOrEmpty(VacationPageModels.Fio) &&
                  VacationPageModels.Fio != "NOTALLOWED")
            {
                EndLoad();
            }
            else
            {
                await Close("Не удалось получить данные.");
            }
        }

        /// <summary>
        /// Read and set only inside the main-thread callback of Close, so concurrent callers cannot
        /// both pass the check.
        /// </summary>
        bool _closing;

        /// <summary>
        /// Shows the error and leaves the page, once however many checks fail.
        /// </summary>
        private Task Close(string message) => Device.InvokeOnMainThreadAsync(async () =>
        {
            // Only the first message is shown; e.g. a NOTALLOWED result triggers Close twice, and
            // the second call ends here.
            if (_closing)
                return;
            _closing = true;
            await DisplayAlert("Ошибка", message, "ОK");
            // Runs after the user dismisses the alert, removing this page from the navigation
            // stack.
            await Navigation.PopAsync();
        });

        private void EndLoad()
        {
            // Swaps the activity indicator for the loaded content.
            mainStackLayout.IsVisible = true;
            ActInd.IsVisible = false;
        }

        private void FirstVacationStackButton_Clicked(object sender, EventArgs e)
        {
            // Each button toggles only its own section, so any combination can be open.
            FirstVacationStack.IsVisible = !FirstVacationStack.IsVisible;
        }

        private void SecondVacationStackButton_Clicked(object sender, EventArgs e)
        {
            SecondVacationStack.IsVisible = !SecondVacationStack.IsVisible;
        }

        private void ThirdVacationStackButton_Clicked(object sender, EventArgs e)
        {
            ThirdVacationStack.IsVisible = !ThirdVacationStack.IsVisible;
        }
    }

}
