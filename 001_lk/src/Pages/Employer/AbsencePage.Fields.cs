/*
 * Builds the Xamarin.Forms controls for single absence-form fields (time, text, suggestion,
 * picker, file) and for repeatable table sections of document rows, and handles their taps and
 * selection changes. Each field builder wraps its control with CreateFieldRow and the field
 * definition item, and per-control values are stored and read back through
 * SetAnketFieldLinkedValue and GetAnketFieldLinkedValue. Field entries are kept in the
 * anketFields_ dictionary keyed by name, and a control's entry is found by searching each entry's
 * Control list. A table is a StackLayout whose direct children are a caption Label, one Frame per
 * document row, and at most one bare StackLayout holding the add button. The table code tells
 * these apart by exact runtime type, so counting rows and spotting the add button both depend on
 * that layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lk.Models.Employer;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using lk.Employer;

namespace lk.Pages.Employer
{
    using View = Xamarin.Forms.View;
    public partial class AbsencePage : ContentPage, MyView.EntrySugView.IDataLoader
    {
        #region Handlers        

        /// <summary>
        /// Builds a time field. An empty or null value starts at midnight; any other value goes
        /// through TimeSpan.Parse, so "9:30" becomes 09:30:00, and text that isn't a time throws
        /// FormatException.
        /// </summary>
        View CreateFieldTime(string value, object item)
        {
            var field = new TimePicker()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Time = String.IsNullOrEmpty(value) ? TimeSpan.Zero : TimeSpan.Parse(value),
                TextColor = Anket_Fields_Color
            };

            // The border is removed, and the BoxView below draws a one-unit line in the field
            // colour instead.
            field.Effects.Add(new RemoveBorderEffect());

            BoxView bvSeparator = new BoxView { Color = Anket_Fields_Color, HeightRequest = 1 };
            // On Android the negative top margin of 10 pulls the separator up under the control.
            if (Device.RuntimePlatform == Device.Android)
            {
                bvSeparator.Margin = new Thickness(0, -10, 0, 0);
            }

            StackLayout inner = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Spacing = 0 };
            inner.Children.Add(field);
            inner.Children.Add(bvSeparator);
            return CreateFieldRow(item, inner);
        }

        /// <summary>
        /// Builds a plain text entry with the same underline layout as the time field. A null value
        /// shows as an empty entry.
        /// </summary>
        View CreateFieldText(string value, object item)
        {
            Entry field = new Entry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = value ?? "",
                TextColor = Anket_Fields_Color
            };

            field.Effects.Add(new RemoveBorderEffect());

            BoxView bvSeparator = new BoxView { Color = Anket_Fields_Color, HeightRequest = 1 };
            if (Device.RuntimePlatform == Device.Android)
            {
                bvSeparator.Margin = new Thickness(0, -10, 0, 0);
            }

            StackLayout inner = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Spacing = 0 };
            inner.Children.Add(field);
            inner.Children.Add(bvSeparator);
            return CreateFieldRow(item, inner);
        }

        /// <summary>
        /// Builds a suggestion field from the catalog whose Name equals srcId. When the page is
        /// disabled, it falls back to a plain text entry that shows the value.
        /// </summary>
        View CreateFieldHint(string srcId, object item, string value = null)
        {
            if (IsDisabled)
            {
                return CreateFieldText(value, item);
            }

            CatalogByMode catalog = null;
            // The first catalog with a matching name wins. If none matches, the suggestion list
            // stays empty.
            foreach (var c in Model.Catalogs)
            {
                if (c.Name == srcId)
                {
                    catalog = c;
                    break;
                }
            }

            List<HintItemModel> items = new List<HintItemModel>();
            if (catalog != null)
            {
                for (var i = 0; i < catalog.Catalogs.Count; i++)
                {
                    int id = catalog.Catalogs[i].Id;
                    string name = catalog.Catalogs[i].Name;
                    // Entries with Id 0 are left out of the suggestions.
                    if (id != 0)
                    {
                        items.Add(new HintItemModel { Id = id.ToString(), Text = name });
                    }
                }
            }

            MyView.EntrySugView field = new MyView.EntrySugView
            {
                VerticalOptions = LayoutOptions.Center,
                ManageScroll = mainScrollView,
                MinSugLength = 0,
                ItemsSource = items.ToArray()
            };
            if (!String.IsNullOrEmpty(value))
            {
                field.Entry.Text = value;
            }

            return CreateFieldRow(item, field);
        }
        
        /// <summary>
        /// Builds a picker over the catalog named srcId. First throws InvalidOperationException
        /// when no catalog has that name.
        /// </summary>
        View CreateFieldSelect(string caption, string srcId, string value, object item)
        {
            int nValue = 0;
            // A numeric value selects by catalog Id, and any other non-null value selects by Name.
            // For example, value "5" over catalogs with Ids 3 and 5 selects index 1. When several
            // entries match, the last one wins.
            bool bIsInt = Int32.TryParse(value, out nValue);

            List<Catalog> catalogs = Model.Catalogs.First((x) => x.Name == srcId).Catalogs;

            Picker field = new Picker() { 
                VerticalOptions = LayoutOptions.Center, 
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Anket_Fields_Color,
                HorizontalTextAlignment = TextAlignment.Center
            };

            field.Effects.Add(new RemoveBorderEffect());

            BoxView bvSeparator = new BoxView { Color = Anket_Fields_Color, HeightRequest = 1 };
            if (Device.RuntimePlatform == Device.Android) {
                bvSeparator.Margin = new Thickness(0, -10, 0, 0);
            }

            StackLayout inner = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Spacing = 0 };
            foreach (var catalog in catalogs)
            {
                field.Items.Add(catalog.Name);

                if (bIsInt)
                {
                    if (catalog.Id == nValue)
                        field.SelectedIndex = field.Items.Count - 1;
                }
                else
                {
                    // A null value sets index 0 on every pass, so the first item ends up selected.
                    if (value != null)
                    {
                        if (catalog.Name == value)
                            field.SelectedIndex = field.Items.Count - 1;
                    }
                    else
                        field.SelectedIndex = 0;
                }
            }

            // The handler is attached only after the initial selection is set, so setting that
            // selection does not run PickerSelectedIndexChanged.
            field.SelectedIndexChanged += PickerSelectedIndexChanged;

            inner.Children.Add(field);
            inner.Children.Add(bvSeparator);
            var res = CreateFieldRow(item, inner);

            //на всякий случай - пересчитывает высоту строки с полем пикер    
            //чтобы у Label было вертикальное выравнивание по центру
            res.SizeChanged += PickerGridSizeChanged;

            return res;
        }

        /// <summary>
        /// Stores the catalog entry at the picker's index as the field's linked value, or null when
        /// nothing is selected, then re-checks the field conditions. Indexing the list from
        /// GetCatalog with the picker index assumes both are in the same order, which holds when
        /// the items were added in catalog order as CreateFieldSelect does.
        /// </summary>
        private void PickerSelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;
            object val = null;
            if (picker.SelectedIndex >= 0)
            {
                IList<Catalog> catalogs = GetAnketFieldInfoByView(picker)?.GetCatalog();
                if(catalogs != null)
                {
                    val = catalogs[picker.SelectedIndex];
                }
            }
            SetAnketFieldLinkedValue(picker, val);

            CheckFieldsConditions();
        }

        /// <summary>
        /// Sets the row's first grid row to the taller of the label and the control. For example, a
        /// 40-high label beside a 52-high picker stack gives a 52 absolute row. It acts only on a
        /// two-child grid whose first child is a Label, and only once the label has a positive
        /// height.
        /// </summary>
        private void PickerGridSizeChanged(object sender, EventArgs e)
        {
            Grid grid = sender as Grid;
            if(grid is object && grid.Children.Count == 2)
            {
                if (grid.Children[0] is Label)
                {
                    Label label = grid.Children[0] as Label;
                    double height = label.Height;
                    if (height > 0)
                    {
                        height = Math.Max(height, grid.Children[1].Height);
                        grid.RowDefinitions[0].Height = new GridLength(height, GridUnitType.Absolute);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the file control from the form state. A new form (Id 0) gets only the "Choose"
        /// button. On a saved form, the button is shown by default only at stage 0 and only to the
        /// owner whose tab number matches Backend.TabNumber. An existing file id then replaces that
        /// default with "Replace..." (when not disabled) plus "View". With no file, a returned form
        /// gets an "Add" button, and otherwise a "Missing" label is shown when nothing was chosen
        /// yet.
        /// </summary>
        View CreateFieldFile(long? fileId, object item)
        {
            View view = null;
            bool bHasFile = false;

            Frame btnPickFile = new Frame
            {
                BackgroundColor = Color.FromHex("#094FA3"),
                CornerRadius = 10,
                Padding = 10,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HasShadow = false,
                WidthRequest = 150,
                Margin = new Thickness(0,5,0,0),
                Content = new Label
                {
                    Text = "Выбрать",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.HeadTruncation
                }
            };
            TapGestureRecognizer btnPickFileTapRec = new TapGestureRecognizer();
            // Taps on the choose button go to AttachFile_Tapped.
            btnPickFileTapRec.Tapped += AttachFile_Tapped;
            btnPickFile.GestureRecognizers.Add(btnPickFileTapRec);

            Button btnViewFile = new Button
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 2, 5, 2),
                Text = "Просмотр"
            };
            btnViewFile.Clicked += FileButtonViewClicked;

            if (Model.Id == 0)
            {
                view = btnPickFile;
            }
            else
            {                
                if(Model.StageId == 0)
                {
                    if (Model.OwnerTabNum == Backend.TabNumber)
                    {
                        view = btnPickFile;
                    }
                }
                
                if (fileId.HasValue)
                {
                    StackLayout root = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    if (!IsDisabled)
                    {                        
                        ((Label)btnPickFile.Content).Text = "Заменить...";
                        root.Children.Add(btnPickFile);
                    }
                    
                    root.Children.Add(btnViewFile);
                    view = root;
                    bHasFile = true;

                    // The file id is linked to both buttons and the stack, so
                    // FileButtonViewClicked can read it from the tapped button.
                    SetAnketFieldLinkedValue(btnPickFile, fileId.Value);
                    SetAnketFieldLinkedValue(btnViewFile, fileId.Value);
                    SetAnketFieldLinkedValue(view, fileId.Value);
                }
                else if (IsReturned)
                {
                    StackLayout root = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    ((Label)btnPickFile.Content).Text = "Добавить";
                    root.Children.Add(btnPickFile);
                    view = root;
                }
                else if (view == null)
                {
                    view = new Label
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Text = "Отсутствует"
                    };
                }
            }

            View res = CreateFieldRow(item, view);

            // The entry lookup runs after the row is built, and it marks fields that hold a file
            // with PreventDisable.
            if (bHasFile)
            {
                GetAnketFieldInfoByView(view).PreventDisable = true;
            }
            return res;
        }

        /// <summary>
        /// Opens the file page for the id linked to the tapped button. The cast to long assumes
        /// that CreateFieldFile linked an id to that button.
        /// </summary>
        private async void FileButtonViewClicked(object sender, EventArgs e)
        {
            Button clickedButton = sender as Button;
            if(clickedButton is object)
            {
                long fileId = (long)GetAnketFieldLinkedValue(clickedButton);
                await Navigation.PushAsync(new AbsenceFilePage(fileId));
            }
        }

        /// <summary>
        /// Lets the user pick a file and uploads its bytes. A returned id of 0 counts as a failed
        /// upload and shows an alert. A cancelled pick (null result) does nothing.
        /// </summary>
        private async void FileButtonPickClicked(object sender, EventArgs e)
        {
            Frame clickedFrame = sender as Frame;
            if (clickedFrame is object)
            {
                Controls.FilePickerResult file_picker_data = await Controls.FilePicker.PickFile();
                if (file_picker_data != null)
                {
                    string fileName = file_picker_data.FileName;
                    byte[] fileBytes = file_picker_data.DataBytes;
                    long fileResId = await AppApiDataProvider.PostFileBytes(fileName, fileBytes);
                    if(fileResId != 0 )
                    {
                        // The uploaded id is linked to the tapped frame before any view swap.
                        SetAnketFieldLinkedValue(clickedFrame, fileResId);

                        // The replacement view is built with a null item, so it is not tied to a
                        // field definition; it is swapped in place of the tapped frame inside the
                        // same parent StackLayout. When the pick button was placed directly into
                        // the field row instead of the stacked layout, nothing is swapped and the
                        // linked value above keeps the upload.
                        if (clickedFrame.Parent is StackLayout parent)
                        {
                            View newView = CreateFieldFile(fileResId, null);
                            parent.Children.Remove(clickedFrame);
                            parent.Children.Add(newView);
                        }
                    }
                    else
                    {
                        await DisplayAlert("РЕСУРС", $"Не делает так как должен!", "OK");
                    }
                }
                
            }
        }
        #endregion

        #region TableHandlers
        /// <summary>
        /// Builds a table section: a caption label, then one Frame row per stored item, then the
        /// add button when the page is editable.
        /// </summary>
        View CreateFieldTable(AbsenceFieldValues item)
        {            
            StackLayout table = new StackLayout { Orientation = StackOrientation.Vertical };

            table.Children.Add (new Label 
            {
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalOptions = LayoutOptions.Center,
                Text = item.Caption,
                TextColor = Color.FromHex("#094FA3"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,10,0,0)
            });

            // Ties the field definition to the table layout, so OnAddDocumentClicked can get it
            // back from the table with GetAbsenceFieldValues.
            SetAbsenceFieldValues(table, item);

            foreach (var tabItem in item.AbsenceTableItems)
            {
                // Passing a null container marks the row as built from stored data, so its saved
                // values are shown.
                View row = CreateTableRow(null, tabItem);
                table.Children.Add(row);
            }

            UpdateTableUI(table);
            return table;
        }

        /// <summary>
        /// The padding and transparent background give each row its own layout, and the add button
        /// lives in one of these too.
        /// </summary>
        StackLayout CreateTableRowContainer()
        {
            StackLayout rowContainer = new StackLayout { Orientation = StackOrientation.Vertical };
            rowContainer.Padding = new Thickness(1, 1, 1, 1);
            rowContainer.BackgroundColor = Color.Transparent;
            return rowContainer;
        }

        /// <summary>
        /// Builds one document row inside a Frame. With a null container, the row is built from
        /// stored data and shows item values. With a given container, which is the one holding the
        /// add button, the container is cleared and reused, and the fields start empty.
        /// </summary>
        View CreateTableRow(StackLayout tableRow, AbsenceTableItems tabItem)
        {
            Frame frame = new Frame { CornerRadius = 10, Padding = 10, BackgroundColor = Color.FromHex("#EFF6FF"), Margin = new Thickness(0,5,0,10), HasShadow = false };
            
            //если это новый элемент отчистить контайнер, созданный автоматом и дополнить его в ручную
            bool bInitNew = tableRow == null;
            tableRow = tableRow ?? CreateTableRowContainer();
            tableRow.Children.Clear();
            

            foreach (var item in tabItem.AbsenceTableItemValues)
            {
                //при создании нового элемента
                string value = bInitNew ? item.Value : null;
                // Item types other than the ones listed here add no control.
                if (item.Type == "label")
                {
                    tableRow.Children.Add(CreateFieldLabel( item.Caption));
                }
                else if (item.Type == "date")
                {                    
                    tableRow.Children.Add(CreateFieldDate(value, item));
                }
                else if (item.Type == "time")
                {
                    tableRow.Children.Add(CreateFieldTime(value, item));
                }
                else if (item.Type == "text")
                {
                    tableRow.Children.Add(CreateFieldText(value, item));
                }
                else if (item.Type == "hint")
                {
                    // Suggestion fields always get the stored value, even in a freshly added row.
                    tableRow.Children.Add(CreateFieldHint(item.Source, item, item.Value));
                }
                else if (item.Type == "select")
                {
                    tableRow.Children.Add(CreateFieldSelect(item.Caption, item.Source, value, item));
                }
                else if (item.Type == "file")
                { 
                    // A freshly added row gets no file id, so CreateFieldFile shows the pick
                    // button or the missing label.
                    tableRow.Children.Add(CreateFieldFile(bInitNew ? item.FileId : null, item));
                }
            }

            // The remove button appears only on editable pages.
            if (IsEditable)
            {
                Frame btnRemoveTableItem = new Frame
                {
                    BackgroundColor = Color.FromHex("#E43131"),
                    CornerRadius = 10,
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HasShadow = false,
                    MinimumWidthRequest = 150,
                    Margin = new Thickness(0,5,0,0),
                    Content = new Label
                    {
                        Text = "Удалить элемент",
                        TextColor = Color.White,
                        FontSize = 16,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    }
                };
                TapGestureRecognizer btnDeleteTap = new TapGestureRecognizer();
                btnDeleteTap.Tapped += OnRemoveDocumentClicked;
                btnRemoveTableItem.GestureRecognizers.Add(btnDeleteTap);

                tableRow.Children.Add(btnRemoveTableItem);
            }

            frame.Content = tableRow;
            return frame;
        }

        /// <summary>
        /// Walks from the tapped add button to its container and then to the table. It refuses once
        /// the row count reaches MaxDocumentsToAttach, and otherwise uses the table's first item as
        /// the template for the new row.
        /// </summary>
        private async void OnAddDocumentClicked(object sender, EventArgs e)
        {
            if (sender is Frame btnAdd)
            {
                if (btnAdd.Parent is StackLayout rowContainer)
                {
                    if (rowContainer.Parent is StackLayout table)
                    {
                        int nextRowNum = GetTableRowsCount(table);
                        if (nextRowNum >= MaxDocumentsToAttach)
                        {
                            await DisplayAlert("Ошибка",
                                               String.Format( "Разрешено не более {0} документов", MaxDocumentsToAttach),
                                               "OK");
                            return;
                        }

                        AbsenceFieldValues item = GetAbsenceFieldValues(table);
                        if (item != null)
                        {
                            AbsenceTableItems aktTable = item.AbsenceTableItems.First();
                            buildCurItem_ = item; //Добавляемый при нажатии плюсика

                            // The add button's container becomes the new row's content, so it is
                            // taken out of the table and the new Frame goes to the end.
                            // UpdateTableUI then puts back an add button if there is room. For
                            // example, with a limit of 3 and 2 rows, a third row is added and no
                            // new button appears.
                            View newRow = CreateTableRow(rowContainer, aktTable);

                            table.Children.Remove(rowContainer);
                            table.Children.Add(newRow);
                            UpdateTableUI(table);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Walks from the remove button to its row Frame and then to the table. The last remaining
        /// row can't be removed, and the user is told the field is required.
        /// </summary>
        private async void OnRemoveDocumentClicked(object sender, EventArgs e)
        {
            if (sender is Frame btnRemove)
            {
                if (btnRemove.Parent is StackLayout rowContainer)
                {
                    if (rowContainer.Parent is Frame frame_table)
                    {
                        if (frame_table.Parent is StackLayout table)
                        {
                            int rowsCount = table.Children.Where(x => x.GetType().Equals(typeof(Frame))).Count();
                            if (rowsCount > 1)
                            {
                                if (await DisplayAlert("Внимание", "Удалить документ из анкеты?", "Да", "Нет"))
                                {
                                    table.Children.Remove(frame_table);
                                    // Removing a row can drop the count below the limit, so
                                    // UpdateTableUI may restore the add button.
                                    UpdateTableUI(table);

                                    // Every entry is pruned with RemoveUseless, and entries no
                                    // longer actual are dropped. The loop runs over an array copy,
                                    // because removing keys while enumerating the dictionary's
                                    // Values would throw.
                                    foreach (var v in anketFields_.Values.ToArray())
                                    {
                                        v.RemoveUseless();
                                        if (!v.IsActual)
                                        {
                                            anketFields_.Remove(v.Name);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                await DisplayAlert("Внимание", "Нельзя удалить обязательное поле", "Ок");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The match is on the exact type, so only direct Frame children are counted.
        /// </summary>
        private int GetTableRowsCount(StackLayout table)
        {
            // Document rows are wrapped in a Frame; the add button lives in a bare StackLayout.
            return table.Children.Where(x => x.GetType().Equals(typeof(Frame))).Count();
        }

        private Button GetTableMoreButton(StackLayout table)
        {
            return (table.Children.Where(x => x.GetType().Equals(typeof(StackLayout))).FirstOrDefault() as StackLayout)?.Children[0] as Button;
        }

        /// <summary>
        /// Adds the add button in its own container at the table's end, only when the page is
        /// editable, the row count is below MaxDocumentsToAttach, and no such container is already
        /// present.
        /// </summary>
        private void UpdateTableUI(StackLayout table)
        {
            bool bHasMoreButton = table.Children.Any(x => x.GetType().Equals(typeof(StackLayout)));
            if (!IsEditable)
                return;
            else
            {
                int rowsCount = GetTableRowsCount(table);
                if (rowsCount < MaxDocumentsToAttach && !bHasMoreButton)
                {
                    Frame btnAddTableItem = new Frame
                    {
                        BackgroundColor = Color.FromHex("#094FA3"),
                        CornerRadius = 10,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HasShadow = false,
                        MinimumWidthRequest = 150,
                        Content = new Label
                        {
                            Text = "Добавить элемент",
                            TextColor = Color.White,
                            FontSize = 16,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        }
                    };
                    TapGestureRecognizer btnAddTap = new TapGestureRecognizer();
                    btnAddTap.Tapped += OnAddDocumentClicked;
                    btnAddTableItem.GestureRecognizers.Add(btnAddTap);

                    StackLayout layout = CreateTableRowContainer();
                    layout.Children.Add(btnAddTableItem);
                    table.Children.Add(layout);
                }
            }
        }
        #endregion

        #region Anket data
        /// <summary>
        /// Returns null for a name that has no entry.
        /// </summary>
        private AnketFieldInfo GetAnketFieldInfo(string name)
        {
            if (anketFields_.TryGetValue(name, out var info))
            {
                return info;
            }
            return null;
        }

        /// <summary>
        /// Returns the first entry whose Control list contains the view, or null when none does.
        /// </summary>
        private AnketFieldInfo GetAnketFieldInfoByView(View v)
        {
            return anketFields_.Values.Where(x => x.Control.Contains(v)).FirstOrDefault();
        }

        /// <summary>
        /// Returns null for an unknown name. Otherwise it reads the value through the overload with
        /// -1.
        /// </summary>
        private object GetAnketFieldValue(string name)
        {
            AnketFieldInfo info = GetAnketFieldInfo(name);
            if (info == null)
            {
                return null;
            }
            return GetAnketFieldValue(info, -1);
        }
        #endregion
    }
}
