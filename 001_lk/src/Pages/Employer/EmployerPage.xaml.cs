/*
 * Opens the employer service for an authorized user, loads their profile and shows how many of
 * their requests still need handling. On each appearance it checks the user is signed in and
 * allowed to use the service. Once per access token it asks the server for the user's personnel
 * number, loads the employee profile into the shared Backend state, and adds counts of unviewed
 * requests to two labels. A static flag caches the access check across instances, but only a true
 * answer is kept. The button handlers open request lists or the absence types page, taking role
 * and number from Backend.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lk.Core;
using lk.Employer;
using lk.Models.Employer;
using lk.View;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using static lk.Core.Glob;

namespace lk.Pages.Employer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmployerPage : ContentPage
    {
        /// <summary>
        /// The token that last led to a found personnel number; while AccessToken is unchanged, a
        /// return to the page only refreshes the counters and skips the lookup.
        /// </summary>
        string lastToken;
        string lastTabNum;
        /// <summary>
        /// Shared by every instance of the page; it stays false until the server answers true, so a
        /// denial or a failure is asked again on the next appearance.
        /// </summary>
        static bool erAccessCache = false;

        public EmployerPage()
        {
            InitializeComponent();

            Helper.AnalyticsAdd("Просмотр Электронного работодателя");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (IsAut == true)
            {
                var erAccess = await GetERAccess();
                if (erAccess)
                {
                    string tabNum = null;

                    //если перезашли в пределах одной сессии, то просто обновляем счетчики запросов
                    //в противном случае находим табельный через сервер
                    try
                    {
                        // A null lastToken means the first successful visit, and a different token
                        // means a new sign-in; the data panel stays hidden until LoadEmployeeInfo
                        // succeeds.
                        if ((lastToken == null) || (lastToken != AccessToken))
                        {
                            indWait.IsVisible = true;
                            conData.IsVisible = false;
                            tabNum = await WebService.GetTabNumber();
                        }
                        else
                        {
                            // The counter methods are async void and not awaited, so they run on
                            // after this return; the profile is not reloaded.
                            GetAndSetNotViewRequestCountForMyRequests();
                            GetAndSetNotViewRequestCountForForMe();
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        // A failed lookup is handled like an empty number, so it ends in the alert
                        // and pop below.
                        tabNum = null;
                    }

                    if (String.IsNullOrWhiteSpace(tabNum))
                    {
                        await DisplayAlert("Ошибка", "Табельный номер не найден", "OK");
                        await Navigation.PopAsync();
                        return;
                    }

                    // The token is stored only after a number is found, so a failed lookup is
                    // retried on the next appearance.
                    lastToken = AccessToken;
                    lastTabNum = tabNum;
                    // LoadEmployeeInfo is async void and not awaited, so the counter requests
                    // start while the profile is still loading.
                    LoadEmployeeInfo(tabNum);
                    GetAndSetNotViewRequestCountForMyRequests();
                    GetAndSetNotViewRequestCountForForMe();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Сервис недоступен", "Сервис на текущий момент недоступен, попробуйте позднее", "Ок");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Сервис недоступен", "Сервис доступен только для авторизованных пользователей", "Ок");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        async void bnRequests_Clicked(object sender, EventArgs e)
        {
            // Outgoing requests always open in the Employee role, with the number held in Backend
            // rather than lastTabNum.
            var page = new RequestsPage(lk.Employer.Backend.UserRole.Employee, lk.Employer.Backend.TabNumber, RequestsPage.Category.Outgoing);
            await Navigation.PushAsync(page);
        }

        async void bnRequestsForMe_Clicked(object sender, EventArgs e)
        {
            var role = lk.Employer.Backend.UserRole.Employee;
            // An unknown IsBoss (null) falls back to Employee, the same as false.
            if (lk.Employer.Backend.IsBoss != null) role = lk.Employer.Backend.IsBoss == true ? lk.Employer.Backend.UserRole.Boss : lk.Employer.Backend.UserRole.Employee;
            var page = new RequestsPage(role, lk.Employer.Backend.TabNumber, RequestsPage.Category.Incoming);
            await Navigation.PushAsync(page);
        }

        async void bnNewAbsence_Clicked(object sender, EventArgs e)
        {
            var pageTypes = new AbsenceTypesPage();
            await Navigation.PushAsync(pageTypes);
        }

        async void LoadEmployeeInfo(string tabNum)
        {
            if (String.IsNullOrWhiteSpace(tabNum)) return;
            indWait.IsVisible = true;
            try
            {
                var user = await WebService.GetPersonFull(tabNum);
                // The result is stored in Backend before it is checked, so a null or SNILS-less
                // profile is kept there even when the error below is raised.
                lk.Employer.Backend.Employee = user;
                if (user == null || String.IsNullOrEmpty(user.SNILS))
                    throw new Exception("Для указанного табельного номера ничего найти не удалось");
                conData.IsVisible = true;
            }
            catch (Exception excep)
            {
                // Any load error shows its message and pops the main page's stack; the wait
                // indicator is hidden afterwards in both outcomes.
                await DisplayAlert("Ошибка", String.Format("{0}", excep.Message), "OK");
                await Application.Current.MainPage.Navigation.PopAsync();
            }
            indWait.IsVisible = false;

        }

        async void GetAndSetNotViewRequestCountForMyRequests()
        {
            try
            {
                // isOwn 1 with the worker role asks for the count of requests the user filed.
                var jsonParam = new NotViewRequestCountParams
                {
                    ProcessId = 1,
                    UserTabNum = Glob.TabNumber,
                    RoleName = "worker",
                    isOwn = 1
                };

                // The label text is reset before the count is appended, so repeated appearances do
                // not stack several count lines.
                MyRequestsDescriptionLabel.Text = "Список запросов, поданных Вами";

                await GetAndSetNotViewRequestCount(jsonParam, MyRequestsDescriptionLabel); 
            }
            catch { }
        }

        async void GetAndSetNotViewRequestCountForForMe()
        {
            var IsBoss = false;
            // A null IsBoss counts as not boss; the role then picks "boss" or "worker", and isOwn
            // 0 asks for requests awaiting the user's approval.
            if (lk.Employer.Backend.IsBoss != null) IsBoss = lk.Employer.Backend.IsBoss == true ? true : false;

            try
            {
                var jsonParam = new NotViewRequestCountParams
                {
                    ProcessId = 1,
                    UserTabNum = Glob.TabNumber,
                    RoleName = IsBoss ? "boss" : "worker",
                    isOwn = 0
                };

                ForMeDescriptionLabel.Text = "Список запросов Вам на согласование";

                await GetAndSetNotViewRequestCount(jsonParam, ForMeDescriptionLabel); 
            }
            catch (Exception) { }
        }

        async Task GetAndSetNotViewRequestCount(NotViewRequestCountParams param, Label label)
        {
            string countJson = null;
            string paramJsonStr = JsonConvert.SerializeObject(param);

            // When the user is not signed in no request is sent, countJson stays null and the
            // label is left as it is.
            if (IsAut == true)
            {
                countJson = await HttpHelper.Post($"{APP_PATH}/api/ER/GetNotViewRequestCount", paramJsonStr);
            }

            // The label is changed on the main thread; for example, a reply of 3 appends a new
            // line ending in "(3)", while 0 adds nothing.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!String.IsNullOrEmpty(countJson))
                {
                    try
                    {
                        int count = JsonConvert.DeserializeObject<int>(countJson);
                        if (count != 0)
                        {
                            label.Text += $"{Environment.NewLine}Необходимо обработать: ({count})";
                        }
                    }
                    catch (Exception excep)
                    {
                        // A reply that cannot be read as an integer is logged to analytics with
                        // the page, method and message, then an alert is shown without awaiting
                        // it.
                        Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string>
                        {
                            ["DATETIME-USER"] = $"{DateTime.Now}",
                            ["Page"] = "EmployerPage",
                            ["Method"] = "GetAndSetNotViewRequestCount",
                            ["Exception"] = $"{excep.Message}"
                        });
                        Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                    }
                }
            });
        }

        async Task<bool> GetERAccess()
        {
            try
            {
                // Once true has been cached, later calls return it without a network request.
                if (erAccessCache == false)
                {
                    if (IsAut == true)
                    {

                        // The assignment inside the return caches whatever boolean the server
                        // sends.
                        return erAccessCache = JsonConvert.DeserializeObject<bool>(await HttpHelper.Get($"{APP_PATH}/api/ER/GetAccessER"));
                    }

                    erAccessCache = false;
                    return false;
                }
                return erAccessCache;
            }
            catch (Exception)
            {
                // Any failure, including an unreadable reply, counts as no access and leaves the
                // cache open to a retry.
                erAccessCache = false;
                return false;
            }


        }
    }
}
