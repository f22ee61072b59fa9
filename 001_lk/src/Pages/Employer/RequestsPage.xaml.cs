using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lk.Models.Employer;
using lk.Employer;
using static lk.Employer.Backend;

namespace lk.Pages.Employer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestsPage : ContentPage
    {

        // количество загруженных заявок
        int loadedItemsCount = 0;
        // данные загружаются
        bool dataLoading = false;
        // номер последней начатой загрузки
        int loadNumber = 0;
        /// <summary>
        /// False means active requests are shown and true means completed ones. The same flag sets
        /// isClose in the request and decides whether the date filter panel is shown and applied.
        /// </summary>
        bool needClosed = false;

        public enum Category
        {
            Incoming,
            Outgoing
        }

        /// <summary>
        /// This is public so another page can ask for a refresh. It is also true from construction,
        /// so the first OnAppearing always loads the list.
        /// </summary>
        public bool NeedReload { get; set; } = true;

        private UserRole Role { get; }

        private string TabNumber { get; }

        private Category Cat { get; }

        /// <summary>
        /// Returns the same result as ShowAddressedForMe. The constructor picks one of them based
        /// on the role, only to choose the page title.
        /// </summary>
        private bool ShowIncoming
        {
            get
            {
                return Cat == Category.Incoming;
            }
        }

        private bool ShowAddressedForMe
        {
            get
            {
                return Cat == Category.Incoming;
            }
        }

        private DataTemplate ListItemTemplate
        {
            get
            {
                return ListViewTemplate.ItemTemplate;
            }
        }

        private object ListHeader
        {
            get
            {
                return ListViewTemplate.Header;
            }
        }

        /// <summary>
        /// The hidden lvRequestsTemplate1 CollectionView only holds the item template and header.
        /// LoadRequest copies them onto the lvRequests ListView, which needs the ViewCell root the
        /// template uses.
        /// </summary>
        private CollectionView ListViewTemplate
        {
            get
            {
                return lvRequestsTemplate1;
            }
        }

        private bool IsFilterNeeded
        {
            get
            {
                return needClosed;
            }
        }

        public RequestsPage(UserRole role, string tabNum, Category cat)
        {
            // прорисовываем содержимое страницы
            InitializeComponent();

            // сохраняем роль пользователя
            this.Role = role;

            // сохраняем табельный номер пользователя
            this.TabNumber = tabNum;

            // сохраняем категорию заявки
            this.Cat = cat;

            // устанавливаем начало периода выборок
            DateStart.Date = new DateTime(DateTime.Now.Year, 1, 1);

            // если рядовой сотрудник
            if (this.Role == UserRole.Employee)
            {
                // задаём заголовок страницы
                this.Title = ShowAddressedForMe ? "Адресовано мне" : "Мои запросы";
            }
            else
            {
                // задаём заголовок страницы
                this.Title = ShowIncoming ? "Входящие запросы" : "Исходящие запросы";
            }

            // отмечаем, что список заявок надо перезагрузить
            NeedReload = true;

            // обновляем интерфейс
            UpdateUI();

        }

        protected override void OnAppearing()
        {
            // выполняем, как обычно
            base.OnAppearing();

            // если надо перезагрузить заявки
            if (NeedReload)
            {
                // перезагружаем заявки
                NeedReload = false;
                // The flag is cleared before loading, so appearing again while the load is still
                // running does not start a second load for this reason.
                LoadRequest();
            }
        }

        /// <summary>
        /// The list and the empty-list notice stay hidden until ItemsSource has been assigned at
        /// least once, and again after Reload clears it.
        /// </summary>
        private void UpdateUI()
        {
            // определяем, загружен ли список заявок
            bool loaded = lvRequests.ItemsSource != null;

            // отображаем индикатор загрузки
            indWait.IsVisible = dataLoading;

            // если заявки загружены
            if (loaded)
            {

                // если заявки отсутствуют
                bool listIsEmpty = loadedItemsCount < 1;

                // если заявки отсутствуют
                if (listIsEmpty)
                {
                    // не отображаем список
                    lvRequests.IsVisible = false;

                    // отображаем уведомление о пустом списке
                    lbEmptyList.IsVisible = true;
                }
                else
                {
                    // отображаем список
                    lvRequests.IsVisible = true;

                    // не отображаем уведомление о пустом списке
                    lbEmptyList.IsVisible = false;

                }

                // отображаем панель переключения режимов
                toolsPanel.IsVisible = !indWait.IsVisible;

                // отображаем панель фильтров
                filter_frame.IsVisible = !indWait.IsVisible && IsFilterNeeded;
            }
            else
            {
                lvRequests.IsVisible = false;
                lbEmptyList.IsVisible = false;
            }
        }

        private async void LoadRequest()
        {

            // задаём исходные параметры загрузки списка заявок
            var filter = new RequestListParams()
            {
                // просмотр завершённых заявок
                isClose = needClosed ? 1 : 0,
                // указываем глобальную роль пользователя
                RoleName = this.Role == UserRole.Employee ? "worker" : "boss",
                // указываем являемся ли мы автором заявки
                isOwn = this.Cat == Category.Incoming ? 0 : 1,
                // указываем табельный номер текущего пользвателя
                UserTabNum = this.TabNumber,
                // задаём тип заявок: отсутствия
                ProcessId = 1
            };

            // если нужна фильтрация
            if (IsFilterNeeded)
            {
                // заолняем дату начала периода выборок
                filter.DateBegin = this.DateStart.Date;

                // заолняем дату окончания периода выборок
                filter.DateEnd = this.DateEnd.Date;
            }

            // обновляем статус загрузки данных
            loadedItemsCount = 0;
            // The count is reset before the call. A failed load then leaves it at 0, so the notice
            // is shown instead of a count that belongs to an earlier list.
            dataLoading = true;
            // A newer load started before this one ends makes this one's answer stale.
            var number = ++loadNumber;

            // обновляем интерфейс
            UpdateUI();

            // On failure ItemsSource keeps its previous value. After Reload that value is null, so
            // neither the list nor the notice appears.
            try
            {

                // загружаем заявки
                var result = await WebService.RequestList(filter);
                if (number != loadNumber) return;

                // указываем шапку
                lvRequests.Header = this.ListHeader;

                // указываем шаблон
                lvRequests.ItemTemplate = this.ListItemTemplate;

                // заполняем список заявок
                lvRequests.ItemsSource = result;

                // обновляем статус загрузки данных
                loadedItemsCount = result.Count;

            }
            catch (Exception error)
            {
                if (number != loadNumber) return;
                // выводим сообщение об ошибке
                await this.DisplayAlert("Ошибка", $"{error.Message}", "OK");
            }


            // This runs after both success and error of the latest load, so the loading indicator
            // is always hidden and the panels are shown again.
            dataLoading = false;

            // обновляем интерфейс
            UpdateUI();

        }

        /// <summary>
        /// Keeps the range at 365 days or less. For example, start 01.01.2024 with end 01.03.2025
        /// pulls the end back to 31.12.2024. If the start is moved past the end, the end moves up
        /// to equal it.
        /// </summary>
        private void dtStart_DateSelected(object sender, DateChangedEventArgs e)
        {
            // если период больше года
            if ((DateEnd.Date - DateStart.Date).TotalDays > 365)
            {
                // уменьшаем день окончания периода
                DateEnd.Date = DateStart.Date.AddDays(365);
            }
            else
            {
                // если дата окончания меньше даты начала
                if (DateStart.Date > DateEnd.Date)
                {
                    // увеличиваем день окончания периода
                    DateEnd.Date = DateStart.Date;
                }
            }
        }

        /// <summary>
        /// Mirrors the start handler. Moving the end more than 365 days past the start pulls the
        /// start forward, and an end earlier than the start drags the start back to it.
        /// </summary>
        private void dtEnd_DateSelected(object sender, DateChangedEventArgs e)
        {
            // если период больше года
            if ((DateEnd.Date - DateStart.Date).TotalDays > 365)
            {
                // увеличиваем день начала периода
                DateStart.Date = DateEnd.Date.AddDays(-365);
            }
            else
            {
                // если дата окончания меньше даты начала
                if (DateStart.Date > DateEnd.Date)
                {
                    // уменьшаем день начала периода
                    DateStart.Date = DateEnd.Date;
                }
            }
        }

        private void bnStageInwork_Clicked(object sender, EventArgs e)
        {

            // если уже просмотр активных заявок
            if (!needClosed) return;

            // обновляем режим просмотра заявок
            needClosed = false;

            // обновляем состояние интерфейса 
            Reload();

            // Reload calls UpdateUI while ItemsSource is null, and in that state the filter panel
            // is not touched. It therefore has to be hidden here explicitly.
            this.filter_frame.IsVisible = false;
            this.closed_boxview.IsVisible = false;
            this.inwork_boxview.IsVisible = true;
        }

        private void bnStageClosed_Clicked(object sender, EventArgs e)
        {

            // если уже просмотр завершённых заявок
            if (needClosed) return;

            // обновляем режим просмотра заявок
            needClosed = true;

            // обновляем состояние интерфейса 
            Reload();
            // The filter panel is not shown here. UpdateUI reveals it once the load finishes.
            this.inwork_boxview.IsVisible = false;
            this.closed_boxview.IsVisible = true;
        }

        private void Reload()
        {
            // сбрасываем текущий список заявок
            lvRequests.ItemsSource = null;

            // обновляем состояние интерфейса 
            UpdateUI();

            // обновляем список выдаваемых заявок в соответствии с новым режимом просмотра заявок
            LoadRequest();
        }

        private void bnFind_Clicked(object sender, EventArgs e)
        {
            // The chosen dates are sent only in completed mode, because IsFilterNeeded mirrors
            // needClosed.
            LoadRequest();
        }


        /// <summary>
        /// Only absence requests (ProcessId 1, the same type the list query asks for) open a page.
        /// Taps on any other item do nothing.
        /// </summary>
        private async void lvRequests_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            // получаем карточку, по которой выполнено нажатие
            var selected = e.Item as RequestList;

            // проверяем карточку, по которой выполнено нажатие
            if (selected != null)
            {
                // если выбранная заявка отсутствия
                if (selected.ProcessId == 1)
                {
                    // отображаем страницу отсутствия
                    await this.Navigation
                        .PushAsync(new AbsencePage(selected.Id, selected.StatusName, 0));
                }
            }
        }
    }
}
