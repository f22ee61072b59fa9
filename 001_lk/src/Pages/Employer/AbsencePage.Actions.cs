/*
 * Fills, reads, validates and submits the form of an absence request, and carries out the decision
 * and involvement actions on an existing one. Every form field is an AnketFieldInfo in
 * anketFields_ whose Control and Row lists are indexed in parallel. GetAnketFieldValue and
 * SetAnketFieldValue convert between those controls and plain values. On send, ConditionExecute
 * relaxes Required flags, Validate checks visible required controls, CollectRequestData writes
 * control values back into Model, and Model goes to WebService. Each network action shows its
 * reply through HandleRequestResult, and NavBack then pops the page and flags a RequestsPage
 * beneath it to reload.
 */
using lk.Employer;
using lk.Models.Employer;
using lk.Pages.Employer.MyView;
using lk.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Employer
{
    public partial class AbsencePage : ContentPage, EntrySugView.IDataLoader
    {
        #region Mother's day
        /// <summary>
        /// Prefills the child fields from the given family member. Name and birth date are locked
        /// whenever their fields exist. Certificate fields are filled whenever a certificate is
        /// present but locked only when date, series and number are all non-empty, so a partly
        /// filled certificate stays editable. Only the first control of each field is disabled.
        /// </summary>
        void SetupMothersDay(Family junior)
        {
            var anketFieldFioChild = GetAnketFieldInfo("FioChild");
            var anketFieldDateBirth = GetAnketFieldInfo("DateBirth");
            if (anketFieldFioChild != null)
            {
                SetAnketFieldValue(anketFieldFioChild, junior.FIO);
                anketFieldFioChild.Control[0].IsEnabled = false;
            }
            if (anketFieldDateBirth != null)
            {
                SetAnketFieldValue(anketFieldDateBirth, junior.BirthDate);
                anketFieldDateBirth.Control[0].IsEnabled = false;
            }
            if (junior.BirthCertificate != null)
            {
                var anketFieldDateDoc = GetAnketFieldInfo("DateDoc");
                var anketFieldSerDoc = GetAnketFieldInfo("SerDoc");
                var anketFieldNumDoc = GetAnketFieldInfo("NumDoc");
                // SetAnketFieldValue returns at once for a null field info, so these calls need no
                // null check, unlike the disabling steps below.
                SetAnketFieldValue(anketFieldDateDoc, junior.BirthCertificate.BVDate);
                SetAnketFieldValue(anketFieldSerDoc, junior.BirthCertificate.BSeria);
                SetAnketFieldValue(anketFieldNumDoc, junior.BirthCertificate.BNumber);

                if (!string.IsNullOrEmpty(junior.BirthCertificate.BVDate) && !string.IsNullOrEmpty(junior.BirthCertificate.BSeria) && !string.IsNullOrEmpty(junior.BirthCertificate.BNumber))
                {
                    if (anketFieldDateDoc != null)
                    {
                        anketFieldDateDoc.Control[0].IsEnabled = false;
                    }
                    if (anketFieldSerDoc != null)
                    {
                        anketFieldSerDoc.Control[0].IsEnabled = false;
                    }
                    if (anketFieldNumDoc != null)
                    {
                        anketFieldNumDoc.Control[0].IsEnabled = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// With controlIndex -1 this returns the value of the first control that yields one;
        /// otherwise only the control at that position is read. A Frame, or a control carrying one,
        /// holds a linked value; a hint box gives its text; otherwise the control is a StackLayout
        /// whose first child decides the type. A Picker yields the selected catalog Id, or -1.
        /// </summary>
        private object GetAnketFieldValue(AnketFieldInfo f, int controlIndex = -1)
        {
                // A null field info yields null.
                if (f != null)
                {
                    var j = 0;
                    foreach (var c in f.Control)
                    {
                        if (controlIndex != -1)
                        {
                            // The comparison uses j before it is incremented, so j matches the
                            // position of c; j advances only when a specific index was requested.
                            if (controlIndex != j++)
                            {
                                continue;
                            }
                        }

                        // A Frame returns its linked value even when that value is null, and any
                        // return here ends the scan for controlIndex -1 as well.
                        if (c.GetType().Equals(typeof(Frame)) || GetAnketFieldLinkedValue(c) != null)
                        {
                            return GetAnketFieldLinkedValue(c);
                        }

                        // Any other control that is not a StackLayout also ends the scan, giving
                        // the EntrySugView text or null for other types.
                        if (!(c is StackLayout))
                        {
                            return (c as EntrySugView)?.Text;
                        }

                        if ((c as StackLayout).Children[0] is DatePicker)
                        {
                            return ((c as StackLayout).Children[0] as DatePicker).Date;
                        }

                        if ((c as StackLayout).Children[0] is TimePicker)
                        {
                            return ((c as StackLayout).Children[0] as TimePicker).Time;
                        }

                        if ((c as StackLayout).Children[0] is EntrySugView)
                        {
                            return ((c as StackLayout).Children[0] as EntrySugView).Text;
                        }

                        if ((c as StackLayout).Children[0] is Entry)
                        {
                            return ((c as StackLayout).Children[0] as Entry).Text;
                        }

                        if ((c as StackLayout).Children[0] is Picker)
                        {
                            var index = ((c as StackLayout).Children[0] as Picker).SelectedIndex;
                            // The selected index is applied directly to GetCatalog(), so the
                            // catalog must be in the same order as the picker items; for example,
                            // index 2 returns GetCatalog()[2].Id.
                            return index < 0 ? index : f.GetCatalog()[index].Id;
                        }
                    }
                    
                }

            // Reached for a null field, for an index with no matching control, or when a
            // StackLayout's first child is none of the handled types.
            return null;
        }

        /// <summary>
        /// Reads each control by its position, one value per control, so a table field yields one
        /// entry per row. The array length always equals Control.Count, and entries may be null.
        /// </summary>
        private object[] GetAnketFieldValuesArray(AnketFieldInfo f)
        {
            List<object> anketFieldValuesList = new List<object>();

            for (var j = 0; j < f.Control.Count; j++)
            {
                var objectValue = GetAnketFieldValue(f, j);
                anketFieldValuesList.Add(objectValue);
            }

            return anketFieldValuesList.ToArray();
        }

        /// <summary>
        /// Writes only to the control at controlIndex, the first by default. Any conversion
        /// failure, such as text that is not a date sent to a DatePicker, is swallowed by the catch
        /// and leaves that control unchanged.
        /// </summary>
        private void SetAnketFieldValue(AnketFieldInfo f, string value, int controlIndex = 0)
        {
            try
            {
                if (f != null)
                {
                    var j = 0;
                    // Null is turned into an empty string here, so the branches below never see
                    // null.
                    value = value ?? "";
                    foreach (var c in f.Control)
                    {
                        if (controlIndex != j++)
                        {
                            continue;
                        }

                        // Wrapped controls are matched by exact type. An empty value makes
                        // Convert.ToDateTime or TimeSpan.Parse throw, so a wrapped picker keeps
                        // its previous value.
                        if (c is StackLayout)
                        {
                            var control = (c as StackLayout).Children[0];

                            if (control.GetType().Equals(typeof(Entry)))
                            {
                                ((c as StackLayout).Children[0] as Entry).Text = value;
                            }
                            else if (control.GetType().Equals(typeof(DatePicker)))
                            {
                                ((c as StackLayout).Children[0] as DatePicker).Date = Convert.ToDateTime(value);
                            }
                            else if (control.GetType().Equals(typeof(TimePicker)))
                            {
                                ((c as StackLayout).Children[0] as TimePicker).Time = TimeSpan.Parse(value);
                            }
                        }

                        // Bare pickers differ from wrapped ones: an empty value falls back to the
                        // current date or to a zero time instead of throwing.
                        if (c is DatePicker)
                        {
                            (c as DatePicker).Date = string.IsNullOrEmpty(value) ? DateTime.Now : DateTime.Parse(value);
                            continue;
                        }

                        if (c is TimePicker)
                        {
                            (c as TimePicker).Time = string.IsNullOrEmpty(value) ? TimeSpan.Zero : TimeSpan.Parse(value);
                            continue;
                        }

                        if (c is EntrySugView)
                        {
                            (c as EntrySugView).Text = value;
                            continue;
                        }

                        if (c is Entry)
                        {
                            (c as Entry).Text = value;
                            continue;
                        }
                        // The value is read as a catalog Id, and empty text counts as Id 0.
                        // Non-numeric text throws in int.Parse and ends in the catch.
                        if (c is Picker)
                        {
                            var pick = (c as Picker);
                            var dbSource = f.GetCatalog();
                            var valuei = int.Parse(string.IsNullOrEmpty(value) ? "0" : value);
                            // The search runs from the end, so with duplicate Ids the entry at the
                            // higher index is selected. A match also stores the catalog item as
                            // the control's linked value.
                            for (var i = dbSource.Count - 1; i >= 0; i--)
                            {
                                if (dbSource[i].Id == valuei)
                                {
                                    pick.SelectedIndex = i;
                                    SetAnketFieldLinkedValue(c, dbSource[i]);
                                    return;
                                }
                            }
                            // No matching Id clears both the selection and the linked value.
                            pick.SelectedIndex = -1;
                            SetAnketFieldLinkedValue(c, null);
                            continue;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }

            return;
        }

        /// <summary>
        /// Puts the page in read-only mode by disabling every non-null control, except in fields
        /// marked PreventDisable.
        /// </summary>
        private void DisableFields()
        {
            foreach (var item in anketFields_.Values)
            {
                foreach (var control in item.Control.Where(x => x != null))
                {
                    if (!item.PreventDisable)
                    {
                        control.IsEnabled = false;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Two passes: first every field that depends on a condition is hidden, then each one is
        /// shown again when its controlling field's current value, as text, equals ConditionValue.
        /// Hiding first keeps a field visible if any one of its conditions matches. A picker
        /// compares by catalog Id.
        /// </summary>
        private void CheckFieldsConditions()
        {
            foreach (var item in Model.AbsenceType.AbsenceTypeFieldCondition)
            {
                var anketConditionFieldInfo = GetAnketFieldInfo(item.FieldName);
                if (anketConditionFieldInfo != null)
                {
                    foreach (var row in anketConditionFieldInfo.Row)
                    {
                        row.IsVisible = false;
                    }
                }
            }

            foreach (var item in Model.AbsenceType.AbsenceTypeFieldCondition)
            {
                var anketFieldCondition = GetAnketFieldInfo(item.ConditionName);
                var anketConditionField = GetAnketFieldInfo(item.FieldName);

                if (anketFieldCondition != null && anketConditionField != null)
                {
                    // With controlIndex -1 the first control that gives a value decides. A null
                    // result leaves the dependent field hidden, and a picker with nothing selected
                    // compares as "-1".
                    var currentFieldValue = GetAnketFieldValue(anketFieldCondition);
                    if (currentFieldValue != null)
                    {
                        // The comparison is exact and ordinal on ToString output. A date or time
                        // value therefore has to match its culture-formatted text.
                        if (item.ConditionValue == currentFieldValue.ToString())
                        {
                            foreach (var row in anketConditionField.Row)
                            {
                                row.IsVisible = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlights every empty required visible control and scrolls only to the first one found.
        /// Because the loop runs backwards, that is the last control of the first such field.
        /// Values of "" or "0" count as empty, so a picker on the Id 0 entry and a numeric 0 both fail.
        /// </summary>
        private bool Validate()
        {
            bool isValid = true;
            foreach (var item in anketFields_.Values)
            {
                if (item.IsRequired)
                {
                    for (var j = item.Control.Count - 1; j >= 0; j--)
                    {
                        var control = item.Control[j];
                        var row = item.Row[j];


                        // Every row is reset before it is checked, so highlights from an earlier
                        // attempt disappear once the control is filled.
                        row.BackgroundColor = Color.Transparent;
                        // Hidden controls are skipped, so they never block sending even when the
                        // field is required.
                        if (control.IsVisible)
                        {
                            var value = GetAnketFieldValue(item, j);

                            if (value == null || (value.ToString() == "") || (value.ToString() == "0"))
                            {
                                if (isValid)
                                {
                                    isValid = false;
                                    // The scroll is started but not awaited, and checking
                                    // continues while it runs.
                                    mainScrollView.ScrollToAsync(row, ScrollToPosition.Center, true);
                                }

                                row.BackgroundColor = tplInvalid.BackgroundColor;
                            }
                        }
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Any exception thrown here, including one from the web service, is shown as an alert and
        /// the page stays open.
        /// </summary>
        private async void bnSendRequest_Clicked(object sender, EventArgs e)
        {
            try
            {
                // This call must run before Validate, because it clears Required on fields whose
                // condition does not match. It indexes anketFields_ directly, so a condition naming
                // an unknown field throws and the error alert is shown.
                ConditionExecute();
                if (!Validate())
                {
                    await DisplayAlert("Ошибка", "Необходимо заполнить все обязательные поля!", "OK");
                    return;
                }

                if (!await DisplayAlert("Внимание", $"Вы действительно хотите подать запрос?", "Да", "Нет"))
                {
                    return;
                }

                // Copies control values into Model. This must happen after validation and before
                // the upload.
                CollectRequestData();
                ShowWait(true);
                Model.OwnerTabNum = Backend.TabNumber;

                var res = await WebService.AddAbsenceRequest(Model);

                // HandleRequestResult returns at its first await, so NavBack pops the page while
                // the result alert is still being shown.
                HandleRequestResult(res);

                NavBack(true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка создания запроса", $"{ex.Message}", "OK");
            }

            // The early returns above all occur before ShowWait(true), so the wait indicator is
            // only left on screen if NavBack has already popped the page.
            ShowWait(false);
        }

        private async void bnRemoveRequest_Clicked(object sender, EventArgs e)
        {
            // Only saved requests with a positive Id can be deleted. A null Model also returns
            // here, because a lifted comparison with null is false.
            if (!(Model?.Id > 0))
            {
                return;
            }

            try
            {
                if (!await DisplayAlert("Внимание", "Вы действительно хотите удалить запрос?", "Да", "Нет"))
                {
                    return;
                }

                ShowWait(true);

                var res = await WebService.DeleteAbsenceRequest(Model.Id);

                HandleRequestResult(res);

                NavBack(true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка удаление запроса", $"{ex.Message}", "OK");
            }

            ShowWait(false);
        }

        /// <summary>
        /// A numeric reply of 0 counts as success and any other number is shown as an error code;
        /// for example, "17" is shown as code 17. A reply that is not numeric is shown as it is.
        /// </summary>
        private async void HandleRequestResult(string res)
        {
            if (int.TryParse(res, out int val))
            {
                if (val != 0)
                {
                    await DisplayAlert("Ошибка отправки", $"Код ошибки: {val}", "OK");
                }
                else
                {
                    await DisplayAlert("Уведомление", "Запрос успешно передан", "OK");
                }
            }
            else
            {
                await DisplayAlert("Уведомление", res, "OK");
            }
        }

        /// <summary>
        /// Copies visible control values into Model's fields. Table fields are grouped by
        /// BaseField.Id in tables, so every column field of one table shares a single array of row
        /// items. That array is built when the first column of the table is met, with one row per
        /// control of that column.
        /// </summary>
        private void CollectRequestData()
        {
            Dictionary<long, AbsenceTableItems[]> tables = new Dictionary<long, AbsenceTableItems[]>();
            foreach (var f in anketFields_.Values)
            {
                object[] vals = null;
                AbsenceTableItems[] items = null;
                if (f.TableField != null)
                {
                    var id = f.BaseField.Id;

                    var fieldValues = f.BaseField;
                    // The first existing table item serves as the template for the new rows. First
                    // throws if the table has none, and the caller then shows the exception as an
                    // alert.
                    var valRows = fieldValues.AbsenceTableItems.First().AbsenceTableItemValues.ToArray();

                    vals = GetAnketFieldValuesArray(f);

                    // A later column of the same table reuses the rows built here, but its values
                    // are still read into its own vals.
                    if (!tables.TryGetValue(id, out items))
                    {
                        items = new AbsenceTableItems[vals.Length];
                        for (var j = 0; j < items.Length; j++)
                        {
                            items[j] = new AbsenceTableItems
                            {
                                Id = 0,
                                AbsenceTableId = fieldValues.Id,
                                AbsenceTableItemValues = valRows.Length == 0 ? new List<AbsenceTableItemValues>() :
                                valRows.Select(x =>
                                {
                                    // Each row gets its own clone of the template values, with Ids
                                    // zeroed so the rows are sent as new items. For example, two
                                    // controls and three template values give two rows of three
                                    // values each.
                                    var val = x.Clone();
                                    val.Id = 0;
                                    val.TableItemId = 0;
                                    return val;
                                }).ToList()
                            };
                        }

                        fieldValues.AbsenceTableItems = items;
                        tables.Add(id, items);
                    }
                }

                // Hidden rows are skipped. For a plain field, j only selects the row whose
                // visibility permits the write, and the value itself is read with controlIndex -1.
                for (var j = f.Control.Count - 1; j >= 0; j--)
                {
                    if (!f.Row[j].IsVisible)
                    {
                        continue;
                    }

                    if (f.Field != null)
                    {
                        var val = GetAnketFieldValue(f);

                        if (f.Field.Type == "file")
                        {
                            var toFile = f.Field.File ?? new AbsenceFiles();

                            // A string path attaches new file content and leaves FileId null,
                            // while a long keeps an existing file by its Id. Null clears FileId.
                            f.Field.FileId = (val == null ? null : CollectFileData(ref toFile, val));

                            // With no Id and no content the File is dropped; an earlier File that
                            // already holds content is kept.
                            if (!f.Field.FileId.HasValue && toFile.FileStream == null)
                            {
                                f.Field.File = null;
                            }
                            else
                            {
                                f.Field.File = !f.Field.FileId.HasValue ? toFile : null;
                            }
                        }
                        else
                        {
                            f.Field.Value = (val ?? "").ToString();
                        }
                    }
                    else
                    if (f.TableField != null)
                    {
                        // Row j of the shared table and value j of this field are paired by
                        // position, so the column must not have more controls than the rows built
                        // for its table.
                        var tableItem = items[j];
                        var val = vals[j];
                        // The value is found by matching the template value's Name to the field
                        // name, so the template must contain a value with that name.
                        var valuesRow = tableItem.AbsenceTableItemValues.Where(x => x.Name == f.Name).FirstOrDefault();

                        if (valuesRow.Type == "file")
                        {
                            var toFile = valuesRow.File ?? new AbsenceFiles();

                            valuesRow.FileId = (val == null ? null : CollectFileData(ref toFile, val));

                            if (!valuesRow.FileId.HasValue && toFile.FileStream == null)
                            {
                                valuesRow.File = null;
                            }
                            else
                            {
                                valuesRow.File = !valuesRow.FileId.HasValue ? toFile : null;
                            }
                        }
                        else
                        {
                            valuesRow.Value = (val ?? "").ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a control value into either new upload data or an existing file Id. A path fills
        /// toFile and returns null, a boxed long is returned as the Id, and any other type fails in
        /// the cast and throws.
        /// </summary>
        private long? CollectFileData(ref AbsenceFiles toFile, object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is string path)
            {
                // The login comes from secure storage, falling back to preferences. Result blocks
                // the caller until the storage read finishes.
                var userName = SecureStorage.GetAsync("AdLogin").Result ?? Preferences.Get("AdLogin", null);
                toFile.Id = 0;
                toFile.Name = System.IO.Path.GetFileNameWithoutExtension(path);
                toFile.Ext = System.IO.Path.GetExtension(path);
                // The current tick count serves as the file number, so two files read in the same
                // tick get the same number.
                toFile.FileNumber = DateTime.Now.Ticks;
                toFile.OwnerLogin = userName;
                toFile.TimeUpdate = DateTime.Now;
                // The whole file is read into memory synchronously.
                toFile.FileStream = System.IO.File.ReadAllBytes(path);

                return null;
            }

            return (long)value;
        }

        /// <summary>
        /// Swaps the main content for the wait indicator during network calls, and swaps it back
        /// afterwards.
        /// </summary>
        private void ShowWait(bool show)
        {
            if (show)
            {
                indWait.IsVisible = true;
                conMain.IsVisible = false;
            }
            else
            {
                indWait.IsVisible = false;
                conMain.IsVisible = true;
            }
        }

        /// <summary>
        /// The pressed Frame carries its AbsenceStageDecisions as a linked value, which supplies
        /// the name, the Id sent as DecisionId, and the code.
        /// </summary>
        private async void bnDecisionAction_Clicked(object sender, EventArgs e)
        {
            try
            {
                var btn = sender as Frame;
                if (btn == null)
                {
                    return;
                }

                var action = GetAnketFieldLinkedValue(btn) as AbsenceStageDecisions;
                if (action == null)
                {
                    return;
                }

                var text = action.Name;
                var decision = action.Id;
                var code = action.Code;

                var com = enDecisionComment.Text;

                // A decision whose code is 0 needs a non-blank comment. Without one, the user is
                // scrolled to the comment box and nothing is sent.
                if (code == 0 && string.IsNullOrWhiteSpace(com))
                {
                    await DisplayAlert("Ошибка", "Для отклонения необходимо указать комментарий", "OK");
                    await mainScrollView.ScrollToAsync(enDecisionComment, ScrollToPosition.Center, true);
                    return;
                }

                if (!await DisplayAlert("Внимание", $"Вы действительно хотите совершить действие: {text}?", "Да", "Нет"))
                {
                    return;
                }

                // A missing login is reported through the catch alert, not sent as empty.
                var userName = await SecureStorage.GetAsync("AdLogin") ?? Preferences.Get("AdLogin", null);
                if (userName == null)
                {
                    throw new Exception("Внутренняя ошибка, пожалуйста, сообщите об этом в техподдержку");
                }

                // Request, stage and owner come from Model, and the acting user comes from
                // Backend.Employee plus the stored login.
                AbsenceDecisionRequest req = new AbsenceDecisionRequest
                {
                    RequestId = Model.Id,
                    StageId = Model.StageId,
                    OwnerTabNum = Model.OwnerTabNum,
                    OwnerSource = Model.OwnerSource,
                    DecisionId = decision,
                    Comment = com,
                    UserLogin = userName,
                    UserName = Backend.Employee.FIO,
                    UserPost = Backend.Employee.Post,
                    IsSubstitute = IsSubstitute
                };

                ShowWait(true);

                var res = await WebService.DecideAbsenceRequest(req, Backend.TabNumber);

                HandleRequestResult(res);

                NavBack(true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка", $"{ex.Message}", "OK");
            }

            ShowWait(false);
        }

        /// <summary>
        /// Works out which item to remove from the position of the ViewCell that holds the button.
        /// This relies on the list's cells being in the same order as its ItemsSource.
        /// </summary>
        private void OnRemoveInvolvedItem_Clicked(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            var items = lvDecisionInvolved.GetViewCells();
            if (items == null)
            {
                return;
            }

            var rem = btn.ClosestParentByType(typeof(ViewCell)) as ViewCell;
            var index = items.ToList().FindIndex(x => x == rem);

            if (index != -1)
            {
                var dbSource = ((lvDecisionInvolved.ItemsSource as IEnumerable<HintItemModel>)).ToList();
                dbSource.RemoveAt(index);
                lvDecisionInvolved.ItemsSource = dbSource;
                lvDecisionInvolved.IsVisible = false;
                lvDecisionInvolved.IsVisible = true;
            }
        }

        /// <summary>
        /// The checks run in order and each failure overwrites error, so only the last failing
        /// check is reported. For example, a user who is already chosen and is also the initiator
        /// gets the initiator message. The limit counts saved involves plus pending ones: with a
        /// maximum of 3, 1 saved plus 2 pending is rejected.
        /// </summary>
        private async void enDecisionInvolve_SelectedFromList(EntrySugView.ItemModel item)
        {
            if (item is HintItemModel model && model.Tag is UserAD)
            {
                string error = null;
                var involveItem = model.Tag as UserAD;
                var dbSource = ((lvDecisionInvolved.ItemsSource as IEnumerable<HintItemModel>)).ToList();

                if (Model.AbsenceInvolve.Count + dbSource.Count >= MaxInvolvedPeople)
                {
                    error = $"Разрешено не более {MaxInvolvedPeople} привлекаемых";
                }

                // Saved involves are compared by TabNum, and pending ones by Id.
                if (Model.AbsenceInvolve.Where(z => z.InvolveTabNum == involveItem.TabNum).Count() > 0 || dbSource.FirstOrDefault(z => z.Id == involveItem.Id) != null)
                {
                    error = $"Уже выбран";
                }

                if (involveItem.TabNum == Backend.TabNumber)
                {
                    error = $"Является инициатором";
                }

                if (Model.AbsenceStage?.Role?.RequestAccess?.FirstOrDefault()?.TabNum == involveItem.TabNum)
                {
                    error = $"Является согласующим на данном этапе";
                }

                // The search box is cleared whether or not the user was added.
                enDecisionInvolve.Text = "";

                if (error == null)
                {
                    dbSource.Add(model);
                    lvDecisionInvolved.ItemsSource = dbSource;
                    lvDecisionInvolved.IsVisible = false;
                    lvDecisionInvolved.IsVisible = true;
                }
                else
                {
                    await DisplayAlert("Ошибка", error, "OK");
                }

                // The involve button is enabled only while at least one person is pending.
                bnDecisionInvolve.IsEnabled = dbSource.Count > 0;
            }
        }

        /// <summary>
        /// Supplies the suggestion list for EntrySugView. A blank mask returns an empty array
        /// without calling the service. Each user is kept in Tag, where the selection and involve
        /// handlers read it back.
        /// </summary>
        public async Task<EntrySugView.ItemModel[]> LoadItems(EntrySugView sender, string mask)
        {
            if (!string.IsNullOrWhiteSpace(mask))
            {
                List<HintItemModel> hints = new List<HintItemModel>();
                var users = await WebService.GetUserAD(mask, false);
                foreach (var item in users)
                {
                    hints.Add(new HintItemModel { Id = item.Id, Text = item.FIO, Tag = item });
                }
                return hints.ToArray();
            }
            return new EntrySugView.ItemModel[0];
        }

        /// <summary>
        /// Sends every pending person in one InvolveRequest. It needs a linked decision on the
        /// button and at least one pending entry.
        /// </summary>
        private async void bnDecisionInvolve_Clicked(object sender, EventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn == null)
                {
                    return;
                }

                var action = GetAnketFieldLinkedValue(btn) as AbsenceStageDecisions;
                if (action == null)
                {
                    return;
                }

                var dbSource = ((lvDecisionInvolved.ItemsSource as IEnumerable<HintItemModel>)).ToList();
                if (dbSource.Count < 1)
                {
                    return;
                }

                if (!await DisplayAlert("Внимание", $"Вы действительно хотите совершить действие: {action.Name}?", "Да", "Нет"))
                {
                    return;
                }

                // The login here comes from Backend.LoginFromEmail, not from the stored login that
                // the decision handler reads.
                InvolveRequest req = new InvolveRequest
                {
                    RequestId = Model.Id,
                    StageId = Model.StageId,
                    DecisionId = action.Id,
                    Comment = enDecisionComment.Text,
                    UserLogin = Backend.LoginFromEmail,
                    UserName = Backend.Employee.FIO,
                    UserPost = Backend.Employee.Post,
                    Involves = new List<RequestInvolve>()
                };

                // Each pending entry's Tag must be a UserAD, whose Id is sent as the involve
                // login.
                foreach (var item in dbSource)
                {
                    var user = item.Tag as UserAD;
                    req.Involves.Add(new RequestInvolve { InvolveLogin = user.Id, InvolveName = user.FIO, InvolveTabNum = user.TabNum });
                }

                ShowWait(true);

                var res = await WebService.InvolveAbsenceRequest(req, Backend.TabNumber);

                HandleRequestResult(res);

                NavBack(true);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка", $"{ex.Message}", "OK");
            }

            ShowWait(false);
        }

        /// <summary>
        /// With reload set, the page just below this one is flagged when it is a RequestsPage. For
        /// example, with a stack of main page, RequestsPage and this page, index Length-2 is the
        /// RequestsPage.
        /// </summary>
        private async void NavBack(bool reload)
        {
            if (reload)
            {
                var navStack = Navigation.NavigationStack.ToArray();
                if (navStack.Length > 1)
                {
                    if (navStack[navStack.Length - 2] is RequestsPage reqPg)
                    {
                        reqPg.NeedReload = true;
                    }
                }
            }

            await Navigation.PopAsync();
        }

        /// <summary>
        /// Clears Required on the Field and TableField of every dependent field whose controlling
        /// value text differs from ConditionValue. If a field has several conditions, one mismatch
        /// is enough to clear it. Nothing here sets Required back to true, so cleared flags stay on
        /// the model for later sends.
        /// </summary>
        private void ConditionExecute()
        {
            foreach (var item in Model.AbsenceType.AbsenceTypeFieldCondition)
            {
                if (!GetAnketFieldValue(anketFields_[item.ConditionName]).ToString().Equals(item.ConditionValue))
                {
                    if(anketFields_[item.FieldName].Field != null)
                    {
                        anketFields_[item.FieldName].Field.Required = false;
                    }
                    if (anketFields_[item.FieldName].TableField != null)
                    {
                        anketFields_[item.FieldName].TableField.Required = false;
                    }
                }
            }
            return;
        }
    }
}
