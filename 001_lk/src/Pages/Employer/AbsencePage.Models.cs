/*
 * Holds the nested models and helpers the absence request page uses to show request history, track
 * the views built for each questionnaire field, and attach files. AbsenceHistoryModel turns one
 * history record into display strings. AnketFieldInfo ties one request field, either plain or
 * table, to the controls and rows created for it, keeping the two lists aligned by index. Controls
 * no longer under a ContentPage are pruned by RemoveUseless, and a field with no controls left
 * reports IsActual as false. The file picker handler checks size and extension, then stores the
 * picked path on the tapped frame and on its parent.
 */
namespace lk.Pages.Employer
{
    using lk.Models.Employer;
    using Microsoft.AppCenter.Crashes;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using static lk.Pages.Employer.MyView.EntrySugView;
    public partial class AbsencePage : ContentPage, MyView.EntrySugView.IDataLoader
    {
        #region ExchangeModels

        /// <summary>
        /// Suggestion item that carries an Id and an arbitrary Tag alongside the base item's data.
        /// </summary>
        public class HintItemModel : MyView.EntrySugView.ItemModel
        {
            public string Id { get; set; }
            public object Tag { get; set; }
            public HintItemModel() : base("") { }
        }

        /// <summary>
        /// Read-only wrapper over one AbsenceHistory record; every property reads from Source on
        /// each access, so nothing is cached.
        /// </summary>
        public class AbsenceHistoryModel
        {
            AbsenceHistory Source { get; }
            public AbsenceHistoryModel(AbsenceHistory item)
            {
                Source = item;
            }

            public DateTime TimeCreate { get => Source.TimeCreate; }
            public string UserName { get => Source.UserName; }
            public string Status { get => Source.AbsenceStatus.Name; }
            public string Comment { get => Source.Comment; }
            /// <summary>
            /// With a stage present, the text is stage name, role caption and an optional suffix;
            /// with no stage, a fixed creation or correction label is returned.
            /// </summary>
            public string Stage
            {
                get
                {
                    if (Source.AbsenceStage != null)
                    {
                        var extParam = "";
                        if (Source.IsSubstitute == true) extParam = "- Заместитель";
                        // Checked after the substitute flag, so when both flags are true the
                        // involve suffix replaces the substitute one.
                        if (Source.IsInvolve == true) extParam = "- Привлеченный";
                        return $"{Source.AbsenceStage.AbsenceStage.Name} - {Source.AbsenceStage.Role.Caption}{extParam}";
                    }
                    return "Создание / корректировка";
                }
            }
            /// <summary>
            /// A history entry with no decision yet shows a fixed request-submission label instead
            /// of a name.
            /// </summary>
            public string Decision { get => Source.AbsenceDecision == null ? "Подать запрос" : Source.AbsenceDecision.Name; }

        }

        #endregion

        #region AnketFieldInfo

        /// <summary>
        /// Each constructor sets exactly one of Field or TableField, and the other stays null,
        /// which the nullable accessors below rely on.
        /// </summary>
        protected class AnketFieldInfo
        {
            public string Name { get; }
            public AbsenceFieldValues Field { get; }
            public AbsenceFieldValues BaseField { get; set; }

            public AbsenceTableItemValues TableField { get; }
            public IList<View> Control { get => ctrls_; }
            public IList<View> Row { get => rows_; }

            /// <summary>
            /// Index i here always pairs with index i in rows_; every add and remove touches both
            /// lists together.
            /// </summary>
            private List<View> ctrls_ = new List<View>(); // Осторожно с делением контролов!
            private List<View> rows_ = new List<View>();

            /// <summary>
            /// Field's source takes precedence, and TableField's is used only when Field is null or
            /// has no source.
            /// </summary>
            public string Source { get => Field?.Source ?? TableField?.Source; }
            public bool IsRequired { get => Field?.Required == true || TableField?.Required == true; }
            public AbsenceRequest Model { get; }
            public bool IsActual { get => ctrls_.Count > 0; }

            // Отключаемый итем может быть запрещен к отключению
            public bool PreventDisable { get; set; }

            public AnketFieldInfo(AbsenceRequest model, AbsenceFieldValues item, View ctrl, View row)
            {
                Model = model;
                Name = item.Name;

                Field = item;

                ctrls_.Add(ctrl);
                rows_.Add(row);
            }
            public AnketFieldInfo(AbsenceRequest model, AbsenceTableItemValues item, View ctrl, View row)
            {
                Model = model;
                Name = item.Name;

                TableField = item;

                ctrls_.Add(ctrl);
                rows_.Add(row);
            }

            /// <summary>
            /// Only table fields may own more than one control and row; for a plain field the
            /// exception is caught below and shown as an alert.
            /// </summary>
            public async void AddSecondaryRow(View ctrl, View row)
            {
                try
                {
                    if (TableField == null) throw new Exception("Support only table fields");

                    ctrls_.Add(ctrl);
                    rows_.Add(row);
                }
                catch (Exception ex)
                {
                    // Не уверен, что нужно показывать пользователю, но показываем
                    await Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в техподдержку", "OK");

                    // Page and method names go with the error so the crash report shows where it
                    // came from.
                    var eventData = new Dictionary<string, string> {
                        { "Page", nameof(AbsencePage) },
                        { "Method", nameof(AddSecondaryRow) } };
                    Crashes.TrackError(ex, eventData);
                }
            }

            /// <summary>
            /// Returns null when the field has no source; First throws if the request has no
            /// catalog with a matching name.
            /// </summary>
            public IList<Catalog> GetCatalog()
            {
                IList<Catalog> catalog = null;
                if (Source != null)
                    catalog = Model.Catalogs.First(x => x.Name == Source).Catalogs;

                return catalog;
            }

            public void RemoveUseless()
            {
                // Walking backwards lets RemoveAt run without shifting indices that are still to
                // be visited.
                for (int i = ctrls_.Count - 1; i >= 0; i--)
                {
                    if (!IsActualElement(ctrls_[i]))
                    {
                        ctrls_.RemoveAt(i);
                        rows_.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// A view counts as live only while some ancestor is a ContentPage; a null view or one
            /// detached from the tree returns false.
            /// </summary>
            public static bool IsActualElement(View v)
            {
                var p = v?.Parent;
                while (p != null)
                {
                    if (p is ContentPage) return true;
                    p = p.Parent;
                }
                return false;
            }

        }

        #endregion

        #region Properties

        /// <summary>
        /// Both attached properties default to null and bind two-way by default.
        /// </summary>
        public static readonly BindableProperty AbsenceFieldValuesProperty = BindableProperty.CreateAttached("AbsenceFieldValues", typeof(AbsenceFieldValues), typeof(AbsencePage), null, BindingMode.TwoWay);
        public static readonly BindableProperty AnketFieldLinkedValueProperty = BindableProperty.CreateAttached("AnketFieldLinkedValue", typeof(object), typeof(AbsencePage), null, BindingMode.TwoWay);

        #endregion

        /// <summary>
        /// Each row shows the item's Text and an "x" button that removes the item from the list.
        /// </summary>
        DataTemplate CreateInvolvedItemTemplate()
        {
            // The factory runs per cell, so each row gets its own grid and button; column 1 is
            // Auto so the button keeps its own width while the label fills the rest.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var label = new Label { VerticalOptions = LayoutOptions.Center };
                label.SetBinding(Label.TextProperty, "Text");
                Grid.SetColumn(label, 0);
                grid.Children.Add(label);

                var button = new Button
                {
                    Text = "x",
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(2, 2, 2, 2),
                    BackgroundColor = Color.Transparent,
                    BorderWidth = 0,
                    BorderColor = Color.Transparent,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(button, 1);
                // Every row's button shares the same handler, which tells rows apart by the
                // sender.
                button.Clicked += OnRemoveInvolvedItem_Clicked;
                grid.Children.Add(button);

                return new ViewCell { View = grid };
            });
        }

        async void AttachFile_Tapped(object sender, EventArgs e)
        {
            try
            {
                var fileToSend = await FilePicker.PickAsync(new PickOptions { PickerTitle = "Выберите файл" });
                if (fileToSend != null)
                {
                    // A limit of zero or less turns the size check off.
                    if (MaxFileSizeToSendMb > 0)
                    {
                        var fileInfo = new System.IO.FileInfo(fileToSend.FullPath);
                        // The limit is in megabytes, so a limit of 5 allows up to 5 × 1024 × 1024
                        // = 5,242,880 bytes.
                        if (fileInfo.Length > 1024 * 1024 * MaxFileSizeToSendMb)
                        {
                            await DisplayAlert("Ошибка", "Размер файла не должен превышать " + MaxFileSizeToSendMb + " Mb", "OK");
                            return;
                        }
                    }

                    // The extension is lower-cased first, so ".EXE" or ".Bat" are blocked as well.
                    var ext = System.IO.Path.GetExtension(fileToSend.FullPath).ToLower();
                    if (ext == ".exe" || ext == ".cmd" || ext == ".bat")
                    {
                        await DisplayAlert("Ошибка", "Запрещено загружать исполняемые файлы!", "OK");
                        return;
                    }

                    // The sender is expected to be a Frame whose Content is a Label. Any other
                    // shape throws, and the catch below shows the error.
                    var frame = (sender as Frame);
                    (frame.Content as Label).Text = fileToSend.FileName;
                    // The path is stored on both the frame and its parent, so code reading either
                    // element finds the chosen file.
                    SetAnketFieldLinkedValue(frame, fileToSend.FullPath);
                    SetAnketFieldLinkedValue(frame.Parent, fileToSend.FullPath);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a sender of the wrong shape, is shown to the user with
                // the exception message.
                await DisplayAlert("Ошибка", $"{ex.Message}", "OK");
            }
        }



    }
}
