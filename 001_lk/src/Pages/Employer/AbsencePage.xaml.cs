/*
 * Shows and edits an employee absence request. On first appearance it loads the request and access
 * flags from the web service and fills the header and the status and stage rows. It then builds
 * form rows from the request's field list and shows the send and remove buttons, the manager
 * decision buttons, the involved-colleague list and the history according to those flags and the
 * request state. Each field type has its own row factory, and they all end in CreateFieldRow,
 * which registers the row by field name. BuildAnket passes the field being built through
 * buildCurItem_, so it must run after Model is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using lk.Employer;
using lk.Models.Employer;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Path = System.IO.Path;

namespace lk.Pages.Employer
{
    using View = Xamarin.Forms.View;
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AbsencePage : ContentPage, MyView.EntrySugView.IDataLoader
    {
        /// <summary>
        /// Upper limit on documents a request may carry.
        /// </summary>
        const int MaxDocumentsToAttach = 4;
        /// <summary>
        /// Upper limit on involved colleagues.
        /// </summary>
        const int MaxInvolvedPeople = 2;
        /// <summary>
        /// Top-level field that BuildAnket is currently building. CreateFieldRow reads it to set
        /// BaseField on the registered field, so rows built for nested table items still point to
        /// their owning field.
        /// </summary>
        AbsenceFieldValues buildCurItem_ = null;

        bool IsReturned = false; //Возвращенные версии имеют желтый фон полей
        /// <summary>
        /// Set in LoadData when the service grants substitute decision access on an existing
        /// request.
        /// </summary>
        bool IsSubstitute = false;
        /// <summary>
        /// Text and underline colour for date fields. It starts grey and the constructor replaces
        /// it for returned requests, so it must be set before BuildAnket creates any picker.
        /// </summary>
        Color Anket_Fields_Color = Xamarin.Forms.Color.FromHex("#D1D1D1");

        #region BindableProperties

        /// <summary>
        /// Accessors for attached values stored on arbitrary views. The linked-value pair lets a
        /// decision button carry its decision object, so one shared tap handler can tell which
        /// decision was tapped.
        /// </summary>
        public static AbsenceFieldValues GetAbsenceFieldValues(BindableObject view)
        {
            return (AbsenceFieldValues)view.GetValue(AbsenceFieldValuesProperty);
        }
        public static void SetAbsenceFieldValues(BindableObject view, AbsenceFieldValues value)
        {
            view.SetValue(AbsenceFieldValuesProperty, value);
        }

        public static object GetAnketFieldLinkedValue(BindableObject view)
        {
            return view.GetValue(AnketFieldLinkedValueProperty);
        }
        public static void SetAnketFieldLinkedValue(BindableObject view, object value)
        {
            view.SetValue(AnketFieldLinkedValueProperty, value);
        }

        #endregion

        long RequestId { get; }
        int RequestType { get; }
        AbsenceRequest Model { get; set; }

		/// <summary>
		/// Read on every access from the global setting, so a change there takes effect without
		/// rebuilding the page.
		/// </summary>
		int MaxFileSizeToSendMb { get { return Core.Glob.MaxFileSizeToSendMb; } }

        //Анкета редактируема, если это новая запись
        bool IsEditable { get { return Model.Id == 0; } }
        //Анкета запрещена к редактированию
        bool IsDisabled { get; set; }

        /// <summary>
        /// Registry of built form fields, keyed by field Name. BuildAnket clears it before
        /// rebuilding. CreateFieldRow adds a new entry for the first row of a name and attaches
        /// later rows with the same name as secondary rows.
        /// </summary>
        Dictionary<string, AnketFieldInfo> anketFields_ = new Dictionary<string, AnketFieldInfo>();

        /// <summary>
        /// status_name must not be null because Equals is called on it. A reqId of 0 means a new
        /// request, which sets the title to "new request" instead of the number. Data is loaded
        /// later, in OnAppearing.
        /// </summary>
        public AbsencePage(long reqId, string status_name, int reqType = 0)
		{
			InitializeComponent();

            if (status_name.Equals("Возвращен"))
            {
                IsReturned = true;
                Anket_Fields_Color = Xamarin.Forms.Color.FromHex("F0E68C");
            }

            RequestId = reqId;
            RequestType = reqType;

            if (RequestId > 0)
            {
                Title = $"Запрос №{RequestId}";
            }
            else
            {
                Title = $"Новый запрос";
            }

            // настройка элементов выбора подчиненного (для рассмотрения руководителем)
            enDecisionInvolve.Entry.Placeholder = "Поиск по ФИО";
            // The page itself supplies the search results for the subordinate search entry,
            // through its IDataLoader implementation.
            enDecisionInvolve.ItemsSourceLoader = this;
            enDecisionInvolve.SelectedFromList += enDecisionInvolve_SelectedFromList;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Model is null only until the first successful load, so returning to this page from a
            // pushed page does not reload it and discard the user's edits.
            if (Model == null)
            {
                LoadData();
            }
        }



        /// <summary>
        /// async void, so callers cannot await it. Any exception from the service call, the access
        /// checks or the UI setup is caught below, shown as an alert and followed by navigating
        /// back. The wait indicator is then turned off in either case.
        /// </summary>
        private async void LoadData()
        {
            ShowWait(true);

            // All header parts start hidden, so a failed load never shows partial state.
            headerNew.IsVisible = false;
            headerExists.IsVisible = false;
            headerTitle.IsVisible = false;
            anket_shadow.IsVisible = false;

            try
            {
                string tabNum = lk.Employer.Backend.TabNumber;

                AbsenceExt vm = await WebService.GetAbsenceRequest(RequestId, RequestType, tabNum);
                var req = vm.Request; 
 
                // Read access is checked only for existing requests. A new request (RequestId 0)
                // is always allowed to load.
                if (RequestId != 0 && !vm.ReadAccess)
                {
                    throw new Exception("Доступ запрещен");
                }

                //Заголовок (тип заявки и ее статус)
                BindingContext = Model = req;
                // Prefers the full type name, then the short name, then an empty string, so the
                // title is never null.
                headerTitle.Text = req.AbsenceType?.FullName ?? req.AbsenceType?.Name ?? "";
                headerTitle.IsVisible = true;

                // For absence type Id 2, a new request cannot be filed when the service reports no
                // children, and the message thrown here becomes the alert text.
                if (req.AbsenceType?.Id == 2 && Model.Id == 0 && vm.Children.Length == 0)
                {
                    throw new Exception("Оформление данного вида неявки невозможно - у вас нет детей младше 16 лет. Если данная информация неверна, обратитесь в отдел по работе с персоналом или фронт-офис Вашего подразделения с соответствующим заявлением.");
                }

                if (req.Id != 0)
                {
                    headerNew.IsVisible = false;
                    headerExists.IsVisible = true;
                    if (req.AbsenceStatus != null)
                    {
                        SL_status.IsVisible = true;
                        L_status.IsVisible = true;
                    }
                    else
                    {
                        SL_status.IsVisible = false;
                        L_status.IsVisible = false;
                    }

                    if (req.AbsenceStage != null)
                    {
                        SL_stage.IsVisible = true;
                        L_stage.IsVisible = true;
                    }
                    else
                    {
                        SL_stage.IsVisible = false;
                        L_stage.IsVisible = false;
                    }
                }
                else
                {
                    headerExists.IsVisible = false;
                    headerNew.IsVisible = true;
                }

                // Example: an existing request at stage 0 owned by the current tab number gives
                // false, so it stays editable. The same request owned by someone else, or at stage
                // 1, gives true and DisableFields runs further down.
                IsDisabled = Model.Id != 0 && (Model.StageId != 0 || Model.OwnerTabNum != tabNum);

                // BuildAnket is async void and is not awaited. Its own errors are reported inside
                // it and do not reach the catch below.
                BuildAnket();

                anket_shadow.IsVisible = true;
                conRequestActions.IsVisible = false;

                conDecision.IsVisible = false; //Действие руководителя с решением по заявке
                conInvolved.IsVisible = false; //Информация о сотрудниках, оставленных за текущим
                conHistory.IsVisible = false; //История заявки

                // Compared with true because IsRequest may be nullable. When it is not true, none
                // of the action, decision, involved or history blocks are shown.
                if (Model.AbsenceType.IsRequest == true)
                {
                    //Скрываем все и будем отображать в зависимости от ситуации
                    conRequestActions.IsVisible = true;
                    bnSendRequest.IsVisible = false;
                    bnRemoveRequest.IsVisible = false;

                    if (Model.Id == 0)
                    {
                        bnSendRequest.IsVisible = true;
                    }
                    else
                    {
                        if (vm.SubstituteDecisionAccess)
                        {
                            IsSubstitute = true;
                        }

                        //Отображаем кнопку удаления запроса только если он еще не на рассмотрении
                        if (Model.StageId == 0 && Model.OwnerTabNum == tabNum)
                        {
                            bnSendRequest.IsVisible = true;
                            bnRemoveRequest.IsVisible = true;
                        }

                        // While the request is open (no TimeClose) and owned by the globally
                        // stored tab number, only removal is offered here. The decision block is
                        // built only in the else branch, for closed requests or for viewers who
                        // are not the owner.
                        if ((req.TimeClose == null && Model.OwnerTabNum == Core.Glob.TabNumber))
                        {
                            bnRemoveRequest.IsVisible = true;
                        }
                        else
                        {
                            if (Model.StageId != 0 && Model.AbsenceStage != null)
                            {
                                if (vm.DecisionAccess || vm.InvolveDecisionAccess || vm.SubstituteDecisionAccess)
                                {
                                    conDecision.IsVisible = true;
                                    // The decision buttons are rebuilt from the current stage's
                                    // decision list on every load.
                                    var options = Model.AbsenceStage.AbsenceStage.AbsenceStageDecisions
                                        .Where(x => x.Code != 2) //Решение "Указать подчиненного" вносим в целевой блок
                                        .ToArray();
                                    if (options.Length > 0)
                                    {
                                        conDecisionList.Children.Clear();
                                        foreach (var dec in options)
                                        {
                                            // Code 0 decisions get a red background and all others
                                            // blue. The decision named "Согласовать" is pushed to
                                            // the start and the rest to the end, so with two
                                            // options they sit at opposite sides.
                                            Frame frame = new Frame
                                            {
                                                BackgroundColor = (dec.Code == 0)
                                                    ? Xamarin.Forms.Color.FromHex("#E43131")
                                                    : Xamarin.Forms.Color.FromHex("#094FA3"),
                                                CornerRadius = 10,
                                                Padding = 15,
                                                WidthRequest = 130,
                                                HorizontalOptions = (dec.Name.Equals("Согласовать"))
                                                    ? LayoutOptions.StartAndExpand
                                                    : LayoutOptions.EndAndExpand,
                                                HasShadow = false,
                                                Content = new Label
                                                {
                                                    Text = dec.Name,
                                                    TextColor = Xamarin.Forms.Color.White,
                                                    FontSize = 17,
                                                    HorizontalTextAlignment = TextAlignment.Center,
                                                    VerticalTextAlignment = TextAlignment.Center
                                                },
                                            };
                                            TapGestureRecognizer tap = new TapGestureRecognizer();
                                            tap.Tapped += bnDecisionAction_Clicked;
                                            frame.GestureRecognizers.Add(tap);
                                            // Attaches the decision to its frame so that
                                            // bnDecisionAction_Clicked can read it back from the
                                            // tapped sender.
                                            SetAnketFieldLinkedValue(frame, dec);

                                            conDecisionList.Children.Add(frame);
                                        }
                                    }

                                    // Данные отображаем, если текущая стадия задачи - решение руководителя
                                    var decStep = Model.AbsenceStage.AbsenceStage.AbsenceStageDecisions
                                        .Where(x => x.Code == 2) //Находим шаг
                                        .FirstOrDefault();

                                    // The involve controls are hidden by default and shown only
                                    // for a boss-role stage that has no involved colleagues yet,
                                    // when the viewer has decision or substitute access.
                                    conDecisionInvolve.IsVisible = false;
                                    lvDecisionInvolved.IsVisible = false;
                                    if (decStep != null)
                                    {
                                        if (vm.DecisionAccess || vm.SubstituteDecisionAccess)
                                        {
                                            if (Model.AbsenceStage?.Role?.Name == "boss" && Model.AbsenceInvolve
                                                    .Count == 0) //Может работать только с ролью "boss", а не с кодами решений, так как на данном этапе решение еще не работает по ролям
                                            {
                                                // Stays disabled until a subordinate is chosen from
                                                // the search list. The decision object is attached
                                                // to the button, like the frames above.
                                                bnDecisionInvolve.IsEnabled = false;

                                                bnDecisionInvolve.Text = decStep.Name;
                                                SetAnketFieldLinkedValue(bnDecisionInvolve, decStep);
                                                lvDecisionInvolved.IsVisible = true;
                                                lvDecisionInvolved.ItemsSource = new HintItemModel[] { };

                                                conDecisionInvolve.IsVisible = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Lists each involved colleague with their decision name, or "нет ответа"
                        // (no answer) when no decision has been recorded.
                        if (Model.AbsenceInvolve.Count > 0)
                        {
                            conInvolved.IsVisible = true;
                            conInvolvedList.Children.Clear();
                            foreach (var inv in Model.AbsenceInvolve)
                            {
                                string decis = inv.AbsenceDecision?.Name ?? "нет ответа";
                                string message = $"{inv.InvolveName}, решение: {decis}";
                                conInvolvedList.Children.Add(new Label {Text = message});
                            }
                        }

                        // CБОРКА ТАБЛИЦЫ ИСТОРИИ ЗАДАЧИ
                        if (Model.AbsenceHistory != null)
                        {
                            conHistory.IsVisible = true;
                            // Each history record is wrapped in a display model for the table.
                            tabHstory.ItemsSource = Model.AbsenceHistory.Select(x => new AbsenceHistoryModel(x)).ToList();
                        }
                    }
                }

                if (IsDisabled)
                {
                    DisableFields();
                }

                // Runs only for new requests of type Id 2. It receives the youngest-child data
                // from the service, which has already passed the child-count check.
                if (Model.Id == 0)
                {
                    if (Model.AbsenceType?.Id == 2)
                    {
                        SetupMothersDay(vm.Junior);
                    }
                }

                // Runs last, after fields are built and possibly disabled.
                CheckFieldsConditions();

            }
            catch (Exception ex)
            {
                await DisplayAlert("Доступ закрыт", $"{ex.Message}", "OK");
                NavBack(false);
            }

            ShowWait(false);
        }


        /// <summary>
        /// Rebuilds the whole form from Model.AbsenceFieldValues in list order. Each field Type
        /// string selects a row factory, "hint" and "select" share one factory, and unknown types
        /// are skipped. An exception from any factory, such as an unparsable date, ends the loop,
        /// so later fields are not added. The user then gets a generic alert and the error is sent
        /// to App Center with the page and method names.
        /// </summary>
        async void BuildAnket()
        {
            try
            {
                anket.Children.Clear();
                anketFields_.Clear();
                foreach (var item in Model.AbsenceFieldValues)
                {//AbsenceFieldValues - поля заявки
                    buildCurItem_ = item;
                    if (item.Type == "label") //Заголовок
                    {
                        anket.Children.Add(CreateFieldLabel(item.Caption));
                    }
                    else if (item.Type == "date") //Дата
                    {
                        anket.Children.Add(CreateFieldDate(item.Value, item));
                    }
                    else if (item.Type == "time") //Время
                    {
                        anket.Children.Add(CreateFieldTime(item.Value, item));

                    }
                    else if (item.Type == "text")//Текст
                    {
                        anket.Children.Add(CreateFieldText(item.Value, item));
                    }
                    else if (item.Type == "hint") //Подсказка
                    {
                        anket.Children.Add(CreateFieldSelect(item.Caption, item.Source, item.Value, item));
                    }
                    else if (item.Type == "select")
                    {
                        anket.Children.Add(CreateFieldSelect(item.Caption, item.Source, item.Value, item));
                    }
                    else if (item.Type == "file") //Файл
                    {
                        anket.Children.Add(CreateFieldFile(item.FileId, item));
                    }
                    else if (item.Type == "table")//Таблица
                    {
                        anket.Children.Add(CreateFieldTable(item));
                    }
                } //конец цикла по полям анкеты
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Ошибка",
                    "Возникла непредвиденная ошибка, пожалуйста, обратитесь в техподдержку",
                    "OK");
                Dictionary<string, string> messages = new Dictionary<string, string>()
                {
                    {"Page", "AbsencePage"},
                    {"Method", "BuildAnket"}
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, messages);
            }
        }

        /// <summary>
        /// Строим базовую строку анкеты
        /// </summary>
        /// <param name="item">Поле анкеты, которое необходимо отобразить в строке</param>
        /// <param name="field">Элемент, отображаемый в строке</param>
        /// <returns></returns>
        View CreateFieldRow(Object item, View field)
        {
            // The item may be a top-level field or a table item, and its Name and Caption are read
            // from whichever type it is. The name must be non-null, because the dictionary lookup
            // below throws on a null key.
            string keyName = (item as AbsenceFieldValues)?.Name ?? (item as AbsenceTableItemValues)?.Name;
            string caption = (item as AbsenceFieldValues)?.Caption ?? (item as AbsenceTableItemValues)?.Caption;

            Label label = new Label {LineBreakMode = LineBreakMode.WordWrap};
            label.VerticalOptions = LayoutOptions.Center;
            label.Text = caption;
            label.TextColor = Color.FromHex("#094FA3");
            label.FontSize = 16;
            Grid.SetColumn(label, 0);
            Grid.SetColumn(field, 2);
            // Three columns: a 120-unit caption column, a 30-unit gap and the field filling the
            // rest. The single Auto row grows with wrapped caption text.
            Grid grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(120, GridUnitType.Absolute)},
                    new ColumnDefinition {Width = new GridLength(30, GridUnitType.Absolute)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1.0, GridUnitType.Auto) }
                },
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 0,
                RowSpacing = 0,
                Children = { label, field }
            };

            AnketFieldInfo anketField;
            // TryGetValue leaves anketField null when the name is new. If the item is neither
            // field type, it stays null and nothing is registered.
            if (anketFields_.TryGetValue(keyName, out anketField))
            {
                anketField.AddSecondaryRow(field, grid);
			}
            else if (item is AbsenceFieldValues fieldValues)
            {
                anketFields_.Add(keyName, anketField = new AnketFieldInfo(Model, fieldValues, field, grid));
            }
            else if (item is AbsenceTableItemValues fieldTableValues)
            {
                anketFields_.Add(keyName, anketField = new AnketFieldInfo(Model, fieldTableValues, field, grid));
            }

            if (anketField != null)
            { // сообщаем полю, что именно является ведущим полем 
                // Set on every call, including for secondary rows, so it always points to the
                // top-level field being built at that moment.
                anketField.BaseField = buildCurItem_;
            }

            return grid;
        }

        /// <summary>
        /// Section heading: a caption with extra top margin, not registered in anketFields_.
        /// </summary>
        View CreateFieldLabel(string caption)
        {
            var newLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
            newLabel.VerticalOptions = LayoutOptions.Center;
            newLabel.Text = caption;
            newLabel.TextColor = Color.FromHex("#094FA3");
            newLabel.FontSize = 16;
            StackLayout sl = new StackLayout();
            sl.Margin = new Xamarin.Forms.Thickness(0, 30, 0, 2);
            sl.Children.Add(newLabel);

            return sl;
        }
        /// <summary>
        /// An empty value shows today's date. Otherwise parsing tries the current culture, then
        /// "dd.MM.yyyy H:mm:ss", then "dd.MM.yyyy", both invariant. For example, "05.03.2021
        /// 9:30:00" that the current culture rejects still parses as 5 March 2021 09:30. Text that
        /// fails all three throws, which ends BuildAnket's loop.
        /// </summary>
        View CreateFieldDate(string value, Object item)
        {
            DateTime dt;
            if (string.IsNullOrEmpty(value))
            {
                dt = DateTime.Now;
            }
            else if (!DateTime.TryParse(value, out dt) && !DateTime.TryParseExact(value, "dd.MM.yyyy H:mm:ss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) && !DateTime.TryParseExact(value, "dd.MM.yyyy",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                throw new Exception("string was not recognized as a valid datetime (" + value + ")");
            }

            var datePicker = new DatePicker
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Date = dt,
                TextColor = Anket_Fields_Color
            };
            // Removes the native picker border. The thin BoxView below then acts as the underline,
            // in the same field colour.
            datePicker.Effects.Add(new Xamarin.CommunityToolkit.Effects.RemoveBorderEffect());

            var bv = new BoxView {Color = Anket_Fields_Color, HeightRequest = 1};
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the negative top margin pulls the underline up, so it sits directly
                // under the picker text.
                bv.Margin = new Thickness(0, -10, 0, 0);
            }

            StackLayout sl = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {datePicker, bv}
            };

            return CreateFieldRow(item, sl);
        }
    }
}
