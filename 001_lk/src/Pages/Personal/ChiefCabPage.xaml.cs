/*
 * A manager's cabinet page loads two things in parallel when it opens. One is the user's full
 * name, taken from Glob.FIO or fetched and decrypted from GetPersonInfo. The other is the
 * department's staff list for the picker date, taken from a cached raw response or fetched from
 * GetInfoForChief. The parsed list is kept untouched in chiefCabModelsOriginal, and ContextBind
 * rebuilds chiefCabModels[0] from it to serve as the BindingContext. The counter buttons and
 * spoilerControl then prune that copy in place: activeType filters rows by attendance, and rows
 * with a null FIO act as group headers that fold and unfold their named rows. Three tab buttons
 * switch which list stack is visible, and tapping a named row opens a detail page. Any load
 * failure goes through Close, which alerts once and pops the page.
 */
using lk.Core;
using lk.Models;
using lk.Pages.ChiefCabs;
using lk.Renderers;
using lk.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChiefCabPage : ContentPage
    {
        #region Properties
        string _resp;
        bool _isRefresh;

        /// <summary>
        /// Parsed server response. ContextBind reads element 0 as the source for the department
        /// name, the sschOrAll value and the full row list each time it rebuilds the view.
        /// </summary>
        public ObservableCollection<ChiefCabModel> chiefCabModelsOriginal { get; set; }
        /// <summary>
        /// Always holds a single model, element 0. It is the page's BindingContext, and the counter
        /// and fold handlers remove rows from its Employees in place until the next ContextBind
        /// replaces it.
        /// </summary>
        public ObservableCollection<ChiefCabModel> chiefCabModels { get; set; }

        public ObservableCollection<Employee> Employees { get; set; }
        /// <summary>
        /// These three counters are copied from the first response element in Load. ContextBind
        /// copies them again onto every new chiefCabModels[0], because each call creates a fresh
        /// model that would otherwise lack them.
        /// </summary>
        public string ssch { get; set; }
        public string appearances { get; set; }
        public string notAppearances { get; set; }
        #endregion

        /// <summary>
        /// The current counter filter: "Всего", "Явки" or "Неявки". Every filter decision compares
        /// against these exact strings.
        /// </summary>
        private string activeType = "Всего";

        public ChiefCabPage()
        {
            InitializeComponent();
            // The three lists get item templates built in code from the Create...Cell methods
            // rather than from XAML.
            WageInquiryList.ItemTemplate = new DataTemplate(CreateWageInquiryCell);
            WorkAppearanceList.ItemTemplate = new DataTemplate(CreateWorkAppearanceCell);
            VacationLimitsList.ItemTemplate = new DataTemplate(CreateVacationLimitsCell);

            // Records one analytics event per page construction.
            Helper.AnalyticsAdd("Просмотр кабинета руководителя", null);

            // Only on iOS does the date picker get RemoveBorderEffect; other platforms keep the
            // default border.
            if (Device.RuntimePlatform == "iOS")
                datep.Effects.Add(new RemoveBorderEffect());

            // Not awaited, so the constructor returns at once while both loads run. Load catches
            // its own failures and closes the page through Close.
            Load();
        }

        #region Load()
        /// <summary>
        /// Runs the name load and the department load on thread-pool tasks and waits for both. Each
        /// task touches controls only through main-thread invocations. A fault in either task
        /// surfaces from WhenAll into the outer catch, but only after the other task has finished.
        /// </summary>
        private async Task Load()
        {
            try
            {
                await Task.WhenAll(new List<Task>() {
                    Task.Run(async () =>
                    {
                        // The name request runs only when Glob.FIO is still empty, so a name
                        // cached by an earlier visit skips the network.
                        if (string.IsNullOrEmpty(Glob.FIO))
                        {
                            string resp = await HttpHelper.Get($"{Glob.APP_PATH}/api/Personal/GetPersonInfo", 15);

                            if (resp != null)
                            {
                                // Decoding chain: the response is a JSON string, its value is
                                // base64 ciphertext, and DecryptAes turns it into Person JSON. It
                                // uses a key hashed by CryptoHelper.GetHash and the bytes decoded
                                // from CryptoHelper.sao. A throw anywhere here is not caught in
                                // this task; it faults the task and reaches Load's outer catch.
                                byte[] encrypted = Convert.FromBase64String(JsonConvert.DeserializeObject<string>(resp));
                                string keyString = CryptoHelper.GetHash("<ENCRYPTION_KEY>");
                                byte[] saoByte = Convert.FromBase64String(CryptoHelper.sao);
                                Person person = JsonConvert.DeserializeObject<Person>(CryptoHelper.DecryptAes(encrypted, keyString, saoByte));

                                if (person != null)
                                {
                                    // Caching the name in Glob lets later openings take the
                                    // no-request branch.
                                    Glob.FIO = person.FIO;

                                    // BeginInvokeOnMainThread does not wait, so this task can
                                    // finish before the label is filled.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        try
                                        {                                            
                                            // The server may return a Person whose FIO is empty;
                                            // the label is then hidden rather than shown blank.
                                            if (string.IsNullOrEmpty(Glob.FIO))
                                                fio.IsVisible = false;
                                            else
                                                fio.Text = Glob.FIO;

                                            // Reveals the main layout once the name part is ready,
                                            // in both the fetched and the cached branch.
                                            EndLoad();
                                        }
                                        catch (Exception ex)
                                        {
                                            // The Method tag ("Load-1", "Load-2", "Load-3") tells
                                            // the three main-thread callbacks apart in analytics.
                                            Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string>() { { "DATETIME-USER", DateTime.Now.ToString() }, { "Page", "ChiefCabPage" }, { "Method", "Load-1" }, { "Exception", ex.Message } });
                                            Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                                        }
                                    });
                                }
                                else
                                    await Close("Не удалось получить данные попробуйте позднее.");
                            }
                            else
                                await Close("Не удалось получить данные, проверьте интернет-соединение.");
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    fio.Text = Glob.FIO;

                                    EndLoad();
                                }
                                catch (Exception ex)
                                {
                                    Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string>() { { "DATETIME-USER", DateTime.Now.ToString() }, { "Page", "ChiefCabPage" }, { "Method", "Load-2" }, { "Exception", ex.Message } });
                                    Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                                }
                            });
                        }
                    }),
                Task.Run(async () =>
                {
                    // This try covers fetching, caching and parsing. Any exception here closes the
                    // page rather than faulting the task.
                    try
                    {
                        string resp = "";

                        // The raw response is cached in Glob.chiefCabModelsOriginalResp. Once it
                        // is set, it is reused whatever date the picker shows, and no request is
                        // made.
                        if (string.IsNullOrWhiteSpace(Glob.chiefCabModelsOriginalResp))
                        {
                            // The date is sent as year-month-day from the picker's value at load
                            // time.
                            resp = await HttpHelper.Get($"{Glob.APP_PATH}/api/Content/GetInfoForChief?date={datep.Date.ToString("yyyy-MM-dd")}", 0);

                            // A null response throws on Clone here, which the surrounding catch
                            // turns into a Close.
                            Glob.chiefCabModelsOriginalResp = (string)resp.Clone();
                            _resp = (string)resp.Clone();
                        }
                        else
                        {
                            resp = Glob.chiefCabModelsOriginalResp;
                            _resp = (string)Glob.chiefCabModelsOriginalResp.Clone();
                        }

                        // The parsed value may be null or empty. Indexing element 0 then throws
                        // inside the main-thread callback, which logs and alerts, and the check
                        // after WhenAll then closes the page.
                        chiefCabModelsOriginal = JsonConvert.DeserializeObject<ObservableCollection<ChiefCabModel>>(resp);

                        // This is awaited, unlike the name callbacks, so ContextBind has run
                        // before this task and WhenAll complete.
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            try
                            {
                                // The counters come from the first response element only and are
                                // kept in page fields so that each ContextBind can reapply them.
                                ssch = chiefCabModelsOriginal[0].ssch;
                                appearances = chiefCabModelsOriginal[0].appearances;
                                notAppearances = chiefCabModelsOriginal[0].notAppearances;

                                // The first bind runs with activeType "Всего", so the whole list
                                // is shown.
                                ContextBind();

                                // The bottom indicator gives way to the info layout only after
                                // binding succeeded. On an exception both stay as they were.
                                ActIndBottom.IsVisible = false;
                                informStackLayout.IsVisible = true;
                            }
                            catch (Exception ex)
                            {
                                Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string>() { { "DATETIME-USER", DateTime.Now.ToString() }, { "Page", "ChiefCabPage" }, { "Method", "Load-3" }, { "Exception", ex.Message } });
                                Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                            }
                        });
                    }
                    catch
                    {
                        await Close("Не удалось получить данные попробуйте позднее.");
                    }
                })});

                // Runs after both tasks finish and after the main-thread callback that sets
                // chiefCabModels. If it is still null, this access throws and goes to the outer
                // catch, which closes the page.
                if (chiefCabModels[0] == null)
                    await Close("Не удалось получить данные попробуйте позднее.");
                else
                {
                    // A blank sschOrAll on the bound model is treated as no usable data, and the
                    // page closes.
                    if (string.IsNullOrWhiteSpace(chiefCabModels[0].sschOrAll))
                        await Close("Не удалось получить данные попробуйте позднее.");
                }
            }
            catch (Exception)
            {
                await Close("Не удалось получить данные попробуйте позднее.");
            }
        }

        /// <summary>
        /// Set on the first Close and never cleared. Close reads and writes it only on the main
        /// thread, so failures from both loads yield a single alert and a single pop.
        /// </summary>
        bool _closing;

        /// <summary>
        /// Shows the error and leaves the page, once however many of the loads fail.
        /// </summary>
        private Task Close(string message) => Device.InvokeOnMainThreadAsync(async () =>
        {
            if (_closing)
                return;
            _closing = true;
            // The pop waits until the user dismisses the alert.
            await DisplayAlert("Ошибка", message, "ОK");
            await Navigation.PopAsync();
        });

        /// <summary>
        /// Called from Load's name callbacks on the main thread; it hides the top indicator and
        /// shows the main layout.
        /// </summary>
        private async void EndLoad()
        {
            ActInd.IsVisible = false;
            mainStackLayout.IsVisible = true;
        }
        #endregion





        #region ContextBind()
        /// <summary>
        /// Builds chiefCabModels[0] from chiefCabModelsOriginal for the current activeType, with
        /// the counters, and binds the page to it. Every call replaces chiefCabModels, so any rows
        /// the caller removed earlier are lost, and every group is shown open. Exceptions in the
        /// filtering are swallowed, which leaves the list as far as it got.
        /// </summary>
        private void ContextBind()
        {
            // The model is new on each call. Its date label uses day.month.year from the picker,
            // while the requests use year-month-day.
            chiefCabModels = new ObservableCollection<ChiefCabModel>()
            {
                new ChiefCabModel()
                {
                    departmentName = chiefCabModelsOriginal[0].departmentName,
                    currentDate = datep.Date.ToString("dd.MM.yyyy"),
                    Employees = new ObservableCollection<Employee>()
                }
            };
            try
            {
                chiefCabModels[0].Employees.Clear();

                // Counts non-summary rows whose IsAppearance matches activeType. activeType holds
                // plural tab names ("Явки", "Неявки") while rows hold "Явка" and "Неявка".
                string status = activeType == "Явки" ? "Явка" : activeType == "Неявки" ? "Неявка" : activeType;
                // Only the count of this lazy query is used. For example, with activeType "Неявки"
                // the status becomes "Неявка", and rows with that IsAppearance are counted, except
                // those whose Profession is "Итого" or "ССЧ".
                var filter = chiefCabModelsOriginal[0].Employees.Where(x => x.IsAppearance == status && x.Profession != "Итого" && x.Profession != "ССЧ");


                // For now this points at the original collection. The copy made at the end of the
                // method is what later in-place removals work on.
                chiefCabModels[0].Employees = chiefCabModelsOriginal[0].Employees;

                // When the chosen filter matches no employee, the model is replaced by an empty
                // one. Everything below then works on an empty list, so the view shows no rows but
                // still gets the counters.
                if (filter.Count() == 0 && activeType != "Всего")
                {
                    chiefCabModels = new ObservableCollection<ChiefCabModel>()
                    {
                        new ChiefCabModel()
                        {
                            departmentName = chiefCabModelsOriginal[0].departmentName,
                            currentDate = datep.Date.ToString("dd.MM.yyyy"),
                            Employees = new ObservableCollection<Employee>()
                        }
                    };
                }

                // For "Всего" no case matches, so every row is kept.
                IEnumerable<Employee> data = chiefCabModels[0].Employees;
                                
                switch (activeType)
                {
                    case "Явки":
                        // Keeps rows marked "Всего" or "Явка" plus the summary rows; rows with any
                        // other IsAppearance, such as "Неявка", are dropped.
                        data = chiefCabModels[0].Employees.Where(x => x.IsAppearance == "Всего" || x.IsAppearance == "Явка" || x.Profession == "Итого" || x.Profession == "ССЧ");
                        break;
                    case "Неявки":
                        data = chiefCabModels[0].Employees.Where(x => x.IsAppearance == "Всего" || x.IsAppearance == "Неявка" || x.Profession == "Итого" || x.Profession == "ССЧ");
                        break;
                }
                //Проверка на запись "Итого" в таблице




                int summaryCount = data.Where(w => w.Profession == "Итого" || w.Profession == "ССЧ").Count();

                if (summaryCount == 0)
                {
                    int employeeCount = data.Where(w => w.FIO != null).Count();
                    

                    if (employeeCount == 0)
                    {
                        data = new ObservableCollection<Employee>();
                    }                        
                }
                
                // Copying into a new ObservableCollection separates the bound list from the
                // original and from the lazy queries above it.
                chiefCabModels[0].Employees = new ObservableCollection<Employee>(data);
            }
            catch (Exception ex)
            {
            }

            // These assignments run even when the filtering above threw, so the counters and
            // sschOrAll are always set before binding.
            chiefCabModels[0].ssch = ssch;
            chiefCabModels[0].appearances = appearances;
            chiefCabModels[0].notAppearances = notAppearances;
            chiefCabModels[0].sschOrAll = chiefCabModelsOriginal[0].sschOrAll;
            // Setting null first makes every binding re-evaluate, even though the model may be the
            // same object as before.
            BindingContext = null;
            BindingContext = chiefCabModels[0];
        }
        #endregion



        #region Кнопка кадрового состава
        /// <summary>
        /// Shows the work-appearance stack and hides the other two. The chooser is scrolled without
        /// animation so that the tapped frame is centred. Only this tab shows
        /// WorkAppearancePanelFrame and sets the chooser to Start alignment; the other tabs hide
        /// the panel and leave the alignment as it is.
        /// </summary>
        private async void WorkAppearanceButton_Clicked(object sender, EventArgs e)
        {
            await scrollChooserPages.ScrollToAsync(WorkAppearanceFrame, ScrollToPosition.Center, false);

            scrollChooserPages.HorizontalOptions = LayoutOptions.Start;

            WorkAppearancePanelFrame.IsVisible = true;

            WorkAppearanceStack.IsVisible = true;
            VacationLimitsStack.IsVisible = false;
            WageInquiryStack.IsVisible = false;

            // #00487c marks the active tab's text and border, and #b3b3b3 marks the inactive ones.
            WorkAppearanceButton.TextColor = Color.FromHex("#00487c");
            WorkAppearanceFrame.BorderColor = Color.FromHex("#00487c");

            VacationLimitsButton.TextColor = Color.FromHex("#b3b3b3");
            VacationLimitsFrame.BorderColor = Color.FromHex("#b3b3b3");

            WageInquiryButton.TextColor = Color.FromHex("#b3b3b3");
            WageInquiryFrame.BorderColor = Color.FromHex("#b3b3b3");
        }
        #endregion

        #region Кнопка запроса заработка
        /// <summary>
        /// This works like the work-appearance handler for the wage list, but hides the counter
        /// panel frame.
        /// </summary>
        private async void WageInquiryButton_Clicked(object sender, EventArgs e)
        {
            await scrollChooserPages.ScrollToAsync(WageInquiryFrame, ScrollToPosition.Center, false);

            WorkAppearancePanelFrame.IsVisible = false;

            WageInquiryStack.IsVisible = true;
            VacationLimitsStack.IsVisible = false;
            WorkAppearanceStack.IsVisible = false;

            WorkAppearanceButton.TextColor = Color.FromHex("#b3b3b3");
            WorkAppearanceFrame.BorderColor = Color.FromHex("#b3b3b3");

            VacationLimitsButton.TextColor = Color.FromHex("#b3b3b3");
            VacationLimitsFrame.BorderColor = Color.FromHex("#b3b3b3");

            WageInquiryButton.TextColor = Color.FromHex("#00487c");
            WageInquiryFrame.BorderColor = Color.FromHex("#00487c");
        }
        #endregion

        #region Кнопка остатка ежегодных отпусков
        /// <summary>
        /// This works like the work-appearance handler for the vacation-limits list, also hiding
        /// the counter panel frame.
        /// </summary>
        private async void VacationLimitsButton_Clicked(object sender, EventArgs e)
        {
            await scrollChooserPages.ScrollToAsync(VacationLimitsFrame, ScrollToPosition.Center, false);

            WorkAppearancePanelFrame.IsVisible = false;

            VacationLimitsStack.IsVisible = true;
            WageInquiryStack.IsVisible = false;
            WorkAppearanceStack.IsVisible = false;

            WorkAppearanceButton.TextColor = Color.FromHex("#b3b3b3");
            WorkAppearanceFrame.BorderColor = Color.FromHex("#b3b3b3");

            VacationLimitsButton.TextColor = Color.FromHex("#00487c");
            VacationLimitsFrame.BorderColor = Color.FromHex("#00487c");

            WageInquiryButton.TextColor = Color.FromHex("#b3b3b3");
            WageInquiryFrame.BorderColor = Color.FromHex("#b3b3b3");
        }
        #endregion



        #region spoilerControl()
        /// <summary>
        /// Folds or unfolds the group whose header (a row with null FIO) was tapped. It then
        /// reapplies the active attendance filter and rebinds. Any exception ends the method
        /// silently, keeping whatever removals were already made.
        /// </summary>
        private void spoilerControl(Employee itemTapped, int ItemIndex)
        {
            try
            {
                // The tapped header is followed by a named row, so its group is open; the code
                // collapses it.
                if (itemTapped.FIO == null &&
                    ItemIndex + 1 != chiefCabModels[0].Employees.Count &&
                    chiefCabModels[0].Employees[ItemIndex + 1].FIO != null)
                {
                    int ItemIndexBefore = 0;

                    // This finds where the group ends: the next header, or Count when the scan
                    // reaches the last row. For example, in [H0, A, B, H1, C], tapping H0 gives 3.
                    // In [H0, A, B] it reaches index 2, which is the last index, and gives 3.
                    for (int i = ItemIndex + 1; i <= chiefCabModels[0].Employees.Count; i++)
                    {
                        if (chiefCabModels[0].Employees[i].FIO == null)
                        {
                            ItemIndexBefore = i;
                            break;
                        }

                        if (i == chiefCabModels[0].Employees.Count - 1)
                        {
                            ItemIndexBefore = i + 1;
                            break;
                        }
                    }

                    // Each removal shifts the next row into slot ItemIndex+1, so the same slot is
                    // removed end−start−1 times. [H0, A, B, H1, C] becomes [H0, H1, C].
                    for (int i = ItemIndex + 1; i < ItemIndexBefore; i++)
                    {
                        chiefCabModels[0].Employees.Remove(chiefCabModels[0].Employees[ItemIndex + 1]);
                    }
                }
                else if (chiefCabModels[0].Employees[ItemIndex].FIO == null)
                {
                    // The tapped header is followed by another header or is last, so its group is
                    // folded; the code expands it.
                    if (ItemIndex + 1 == chiefCabModels[0].Employees.Count || chiefCabModels[0].Employees[ItemIndex + 1].FIO == null)
                    {
                        // Records one flag per header in list order. A header gets true if its
                        // group is open or it is the tapped header, and false if it stays folded.
                        // For example, with [H0, H1] both folded and H1 tapped, the flags are
                        // [false, true].
                        List<bool> isPosts = new List<bool>();

                        for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                        {
                            if (chiefCabModels[0].Employees[i].FIO == null)
                            {
                                if (i + 1 == chiefCabModels[0].Employees.Count)
                                {
                                    if (i == ItemIndex)
                                        isPosts.Add(true);
                                    else
                                        isPosts.Add(false);
                                }
                                else if (chiefCabModels[0].Employees[i + 1].FIO == null)
                                {
                                    if (i == ItemIndex)
                                        isPosts.Add(true);
                                    else
                                        isPosts.Add(false);
                                }
                                else
                                    isPosts.Add(true);
                            }
                        }

                        // Rebuilds the full list with every group open. The flags are then applied
                        // header by header to fold again the groups marked false.
                        ContextBind();

                        for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                        {
                            if (chiefCabModels[0].Employees[i].FIO == null)
                            {
                                int ItemIndexAfter = 0;

                                // A false flag means this group was folded before the tap. Its
                                // rows, up to the next header or the end of the list, are removed
                                // again. In the example, [H0, A, B, H1, C] becomes [H0, H1, C].
                                if (!isPosts[0])
                                {
                                    for (int j = i + 1; j <= chiefCabModels[0].Employees.Count; j++)
                                    {
                                        if (j == chiefCabModels[0].Employees.Count || chiefCabModels[0].Employees[j].FIO == null)
                                        {
                                            ItemIndexAfter = j;
                                            break;
                                        }
                                    }

                                    if (ItemIndexAfter == 0)
                                    {
                                        for (int j = i + 1; j <= chiefCabModels[0].Employees.Count; j++)
                                        {
                                            chiefCabModels[0].Employees.Remove(chiefCabModels[0].Employees[i + 1]);
                                        }
                                    }
                                    else
                                    {
                                        for (int j = i + 1; j < ItemIndexAfter; j++)
                                        {
                                            chiefCabModels[0].Employees.Remove(chiefCabModels[0].Employees[i + 1]);
                                        }
                                    }
                                }

                                // The first flag is consumed for each header, so the flags stay
                                // aligned with the headers in order.
                                isPosts.Remove(isPosts[0]);
                            }
                        }
                    }
                }

                // Rebuilding may have brought back rows hidden by the counter filter. Named rows
                // that do not match are removed again, while headers, whose FIO is blank, stay.
                if (activeType == "Явки")
                {
                    for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                    {
                        if (chiefCabModels[0].Employees[i].IsAppearance != "Явка" && 
                            !string.IsNullOrWhiteSpace(chiefCabModels[0].Employees[i].FIO))
                        {
                            chiefCabModels[0].Employees.RemoveAt(i);
                            // Stepping back after RemoveAt makes the row that moved into slot i
                            // get checked too.
                            i--;
                        }
                    }
                }
                else if (activeType == "Неявки")
                {
                    for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                    {
                        if (chiefCabModels[0].Employees[i].IsAppearance != "Неявка" && 
                            !string.IsNullOrWhiteSpace(chiefCabModels[0].Employees[i].FIO))
                        {
                            chiefCabModels[0].Employees.RemoveAt(i);
                            i--;
                        }
                    }
                }

                BindingContext = null;
                BindingContext = chiefCabModels[0];
            }
            catch
            {
            }
        }
        #endregion

        #region WageInquiryList_ItemTapped(object sender, ItemTappedEventArgs e)
        /// <summary>
        /// Tapping a header folds or unfolds its group. Tapping a named row opens RaschPage for
        /// that employee's TabNumber.
        /// </summary>
        private async void WageInquiryList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Employee itemTapped = e.Item as Employee;

            if (itemTapped.FIO == null)
                spoilerControl(itemTapped, e.ItemIndex);
            else
            {
                await Navigation.PushAsync(new RaschPage(itemTapped.TabNumber));
            }
        }
        #endregion

        #region WorkAppearanceList_ItemTapped(object sender, ItemTappedEventArgs e)
        /// <summary>
        /// In this list only header rows react to taps.
        /// </summary>
        private void WorkAppearanceList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Employee itemTapped = e.Item as Employee;

            if (itemTapped.FIO == null)
                spoilerControl(itemTapped, e.ItemIndex);
        }
        #endregion

        #region VacationLimitsList_ItemTapped(object sender, ItemTappedEventArgs e)
        /// <summary>
        /// Tapping a named row opens VacationLimits for the picker date (year-month-day) and the
        /// employee's TabNumber. Tapping a header folds or unfolds its group.
        /// </summary>
        private async void VacationLimitsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Employee itemTapped = e.Item as Employee;

            if (itemTapped.FIO == null)
                spoilerControl(itemTapped, e.ItemIndex);
            else
                await Navigation.PushAsync(new VacationLimits(datep.Date.ToString("yyyy-MM-dd"), itemTapped.TabNumber));
        }
        #endregion



        #region SschButton_Clicked(object sender, EventArgs e)
        /// <summary>
        /// Returns to the unfiltered view; the rebuild also reopens any folded groups.
        /// </summary>
        private void SschButton_Clicked(object sender, EventArgs e)
        {
            activeType = "Всего";


            ContextBind();

            BindingContext = null;
            BindingContext = chiefCabModels[0];


            // Highlights the total counter and greys out the other two.
            sschLabel.TextColor = Color.FromHex("#00487c");
            sschTitleLabel.TextColor = Color.FromHex("#00487c");

            appearancesLabel.TextColor = Color.FromHex("#b3b3b3");
            appearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");

            notAppearancesLabel.TextColor = Color.FromHex("#b3b3b3");
            notAppearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");
        }
        #endregion

        #region AppearButton_Clicked(object sender, EventArgs e)
        /// <summary>
        /// Switches to the "Явки" view. ItemChanger is true when a named row that is not "Явка" is
        /// showing, or when the current view is "Неявки", meaning the list really has to change.
        /// When the list has no attendances at all, the view shows headers only. Otherwise (the tab
        /// is already active, or every row is an attendance) the tap leaves the whole list that
        /// ContextBind has just bound, colours the total tab and sets activeType to "Всего".
        /// </summary>
        private void AppearButton_Clicked(object sender, EventArgs e)
        {
            bool ItemChanger = false;

            // Inspects the list as currently shown, before the rebuild, and stops at the first
            // match. When the list is empty the loop never runs, so ItemChanger stays false even
            // when the current view is "Неявки".
            for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
            {
                if ((chiefCabModels[0].Employees[i].IsAppearance != "Явка" && !string.IsNullOrEmpty(chiefCabModels[0].Employees[i].FIO)) || activeType == "Неявки")
                {
                    ItemChanger = true;

                    break;
                }
            }

            // Rebuilds the whole list from the original before filtering, so rows that were folded
            // or filtered out earlier come back first.
            string shown = activeType;
            activeType = "Всего";
            ContextBind();
            activeType = shown;

            if (ItemChanger)
            {
                // Named rows that are not "Явка" are removed from the rebuilt list; headers and
                // rows with an empty FIO stay.
                for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                {
                    if (chiefCabModels[0].Employees[i].IsAppearance != "Явка" && !string.IsNullOrEmpty(chiefCabModels[0].Employees[i].FIO))
                    {
                        chiefCabModels[0].Employees.Remove(chiefCabModels[0].Employees[i]);
                        i--;
                    }
                }

                activeType = "Явки";

                BindingContext = null;
                BindingContext = chiefCabModels[0];


                sschLabel.TextColor = Color.FromHex("#b3b3b3");
                sschTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                appearancesLabel.TextColor = Color.FromHex("#00487c");
                appearancesTitleLabel.TextColor = Color.FromHex("#00487c");

                notAppearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                notAppearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");
            }
            else if (chiefCabModels[0].Employees.Count(x => x.IsAppearance == "Явка") == 0 && activeType != "Явки")
            {
                for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                {
                    if (!string.IsNullOrEmpty(chiefCabModels[0].Employees[i].FIO))
                    {
                        chiefCabModels[0].Employees.Remove(chiefCabModels[0].Employees[i]);
                        i--;
                    }
                }
                activeType = "Явки";
                BindingContext = null;
                BindingContext = chiefCabModels[0];

                sschLabel.TextColor = Color.FromHex("#b3b3b3");
                sschTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                appearancesLabel.TextColor = Color.FromHex("#00487c");
                appearancesTitleLabel.TextColor = Color.FromHex("#00487c");

                notAppearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                notAppearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");
            }
            else
            {
                sschLabel.TextColor = Color.FromHex("#00487c");
                sschTitleLabel.TextColor = Color.FromHex("#00487c");

                appearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                appearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                notAppearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                notAppearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");
                activeType = "Всего";
            }
        }
        #endregion

        #region NotAppearButton_Clicked(object sender, EventArgs e)
        /// <summary>
        /// Mirror of AppearButton_Clicked for "Неявки", with "Неявка" as the kept row value.
        /// ItemChanger is also set whenever the current view is "Явки" and the list is not empty.
        /// </summary>
        private void NotAppearButton_Clicked(object sender, EventArgs e)
        {
            bool ItemChanger = false;

            for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
            {
                if ((chiefCabModels[0].Employees[i].IsAppearance != "Неявка" && !string.IsNullOrEmpty(chiefCabModels[0].Employees[i].FIO)) || activeType == "Явки")
                {
                    ItemChanger = true;

                    break;
                }
            }

            string shown = activeType;
            activeType = "Всего";
            ContextBind();
            activeType = shown;

            if (ItemChanger)
            {
                for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                {
                    // Named rows that are not "Неявка" are removed from the rebuilt list; headers
                    // and rows with an empty FIO stay.
                    if (chiefCabModels[0].Employees[i].IsAppearance != "Неявка" && !string.IsNullOrEmpty(chiefCabModels[0].Employees[i].FIO))
                    {
                        chiefCabModels[0].Employees.Remove(chiefCabModels[0].Employees[i]);
                        i--;
                    }
                }

                BindingContext = null;
                BindingContext = chiefCabModels[0];

                sschLabel.TextColor = Color.FromHex("#b3b3b3");
                sschTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                appearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                appearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                notAppearancesLabel.TextColor = Color.FromHex("#00487c");
                notAppearancesTitleLabel.TextColor = Color.FromHex("#00487c");

                // activeType is set after the removals here, while AppearButton sets it before
                // rebinding; ContextBind has already run with "Всего" in both cases.
                activeType = "Неявки";
            }
            else if (chiefCabModels[0].Employees.Count(x => x.IsAppearance == "Неявка") == 0 && activeType != "Неявки")
            {
                for (int i = 0; i < chiefCabModels[0].Employees.Count; i++)
                {
                    if (!string.IsNullOrEmpty(chiefCabModels[0].Employees[i].FIO))
                    {
                        chiefCabModels[0].Employees.Remove(chiefCabModels[0].Employees[i]);
                        i--;
                    }
                }

                BindingContext = null;
                BindingContext = chiefCabModels[0];

                sschLabel.TextColor = Color.FromHex("#b3b3b3");
                sschTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                appearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                appearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                notAppearancesLabel.TextColor = Color.FromHex("#00487c");
                notAppearancesTitleLabel.TextColor = Color.FromHex("#00487c");

                activeType = "Неявки";
            }
            else
            {
                sschLabel.TextColor = Color.FromHex("#00487c");
                sschTitleLabel.TextColor = Color.FromHex("#00487c");

                appearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                appearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");

                notAppearancesLabel.TextColor = Color.FromHex("#b3b3b3");
                notAppearancesTitleLabel.TextColor = Color.FromHex("#b3b3b3");
                activeType = "Всего";
            }
        }
        #endregion
    }
}
