/*
 * Builds, in code, the mission form: a grid of captioned inputs, a bordered name editor, ticket
 * checkboxes, and two collapsible sections for air and rail ticket details.
 * MissionFormTemplate.LoadDataTemplate puts the whole tree together through small helpers. The
 * named checkboxes and expanders all go into one NameScope, and that scope is attached to the
 * returned root. Each section's body is a DataTemplate whose load function, in AviaTicketTemplate
 * or RailTicketTemplate, calls back into the ThirdStep page. Styles come from that page's
 * resources, falling back to the application's, so root must be set before any template loads.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.SendMission
{
    public partial class ThirdStep : ContentPage
    {
        private sealed partial class MissionTemplate
        {
            /// <summary>The ticket forms, built by the page that holds the styles.</summary>
            internal sealed class AviaTicketTemplate
            {
                /// <summary>
                /// Must hold the ThirdStep page: the cast below throws InvalidCastException for any
                /// other type, and a null root leads to a NullReferenceException.
                /// </summary>
                internal object root;
                /// <summary>
                /// Given to a DataTemplate as its load function, so a new air-trip view is built
                /// each time the template is instantiated.
                /// </summary>
                internal object LoadDataTemplate() => ((ThirdStep)root).CreateAirTripTemplate();
            }

            /// <summary>
            /// Works like AviaTicketTemplate, but builds the rail-trip view from the same page.
            /// </summary>
            internal sealed class RailTicketTemplate
            {
                internal object root;
                internal object LoadDataTemplate() => ((ThirdStep)root).CreateRailwayTripTemplate();
            }

            internal sealed partial class MissionFormTemplate
            {
                /// <summary>The page whose resources hold the styles.</summary>
                internal object root;

                /// <summary>
                /// Each call builds a fresh tree and its own NameScope, so the names registered
                /// below never clash between two instances of the form.
                /// </summary>
                internal object LoadDataTemplate()
                {
                    // Collects every name registered by the helpers; it becomes usable once
                    // attached to the returned content.
                    var nameScope = new NameScope();

                    // Two star columns and ten rows, one per field below: the caption goes in
                    // column 0 and the framed input in column 1, at rows 0 to 9.
                    var fieldsGrid = CreateGrid(2, 10);
                    AddEntryField(fieldsGrid, "Организация назначения(*)", 0);
                    AddEntryField(fieldsGrid, "Город назначения(*)", 1);
                    AddEntryField(fieldsGrid, "Адрес назначения", 2);
                    AddField(fieldsGrid, "Дата начала(*)", new DatePicker(), 3);
                    AddField(fieldsGrid, "Время начала", new TimePicker(), 4);
                    AddField(fieldsGrid, "Дата окончания(*)", new DatePicker(), 5);
                    AddField(fieldsGrid, "Время окончания", new TimePicker(), 6);
                    AddEntryField(fieldsGrid, "Цель командировки(*)", 7);
                    AddEntryField(fieldsGrid, "Основание командировки", 8);
                    AddEntryField(fieldsGrid, "Проект", 9);

                    var nameEditor = new Editor
                    {
                        Placeholder = "Наименование",
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White,
                        TextColor = Color.Black,
                        HeightRequest = 100
                    };
                    // The gray layout with 1-unit padding shows through around the white editor as
                    // a thin border.
                    var editorBorder = new StackLayout
                    {
                        Padding = new Thickness(1),
                        BackgroundColor = Color.Gray,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Margin = new Thickness(0, 10, 0, 10),
                        HeightRequest = 100
                    };
                    editorBorder.Children.Add(nameEditor);

                    // Column 0 stays empty so "Туда" and "Обратно" sit above columns 1 and 2 of
                    // ticketsGrid, where the outbound and return checkboxes are placed.
                    var directionGrid = CreateGrid(3, 1);
                    directionGrid.Children.Add(CreateDirectionLabel("Туда"), 1, 0);
                    directionGrid.Children.Add(CreateDirectionLabel("Обратно"), 2, 0);

                    var ticketsGrid = CreateGrid(3, 3);
                    ticketsGrid.Children.Add(CreateCaption("Данные Авиа билета"), 0, 0);
                    // Here the binding path is the same text as the registered name, so IsChecked
                    // follows the CheckAviaTh property of the inherited BindingContext.
                    ticketsGrid.Children.Add(CreateTicketCheckBox(nameScope, "CheckAviaTh", "CheckAviaTh"), 1, 0);
                    ticketsGrid.Children.Add(CreateTicketCheckBox(nameScope, "CheckAviaBack", "CheckAviaBack"), 2, 0);
                    ticketsGrid.Children.Add(CreateCaption("Данные ЖД билета"), 0, 1);
                    ticketsGrid.Children.Add(CreateTicketCheckBox(nameScope, "CheckZhDTh", "CheckZhDTh"), 1, 1);
                    ticketsGrid.Children.Add(CreateTicketCheckBox(nameScope, "CheckZhDBack", "CheckZhDBack"), 2, 1);
                    ticketsGrid.Children.Add(CreateCaption("Гостиница"), 0, 2);
                    // Passing a null path leaves the hotel checkbox unbound; it is only registered
                    // under its name. Column 2 of this row stays empty.
                    ticketsGrid.Children.Add(CreateTicketCheckBox(nameScope, "CheckHotel", null), 1, 2);

                    var form = new StackLayout { Padding = new Thickness(5) };
                    form.Children.Add(fieldsGrid);
                    form.Children.Add(editorBorder);
                    form.Children.Add(directionGrid);
                    form.Children.Add(ticketsGrid);

                    // The section's visibility follows the outbound flag CheckAviaTh, not the
                    // return flag, so it appears whenever the "Туда" box's property is true.
                    var aviaSection = CreateExpanderSection(nameScope, "CheckAviaTh", "expandableViewAvia", "Авиа",
                        new DataTemplate(new AviaTicketTemplate { root = root }.LoadDataTemplate));
                    var railSection = CreateExpanderSection(nameScope, "CheckZhDTh", "expandableViewZhd", "ЖД",
                        new DataTemplate(new RailTicketTemplate { root = root }.LoadDataTemplate));

                    var content = new StackLayout();
                    // The scope is attached to the outer layout, so names registered during the
                    // build can be found from this content and its descendants.
                    NameScope.SetNameScope(content, nameScope);
                    content.Children.Add(form);
                    content.Children.Add(aviaSection);
                    content.Children.Add(railSection);
                    return content;
                }

                /// <summary>
                /// All columns and rows are star-sized, so they share the space equally. The row
                /// spacing of 20 also applies to the one-row direction grid, where it has no
                /// visible effect.
                /// </summary>
                private static Grid CreateGrid(int columns, int rows)
                {
                    var grid = new Grid { RowSpacing = 20 };
                    for (int i = 0; i < columns; i++)
                        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    for (int i = 0; i < rows; i++)
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                    return grid;
                }

                private Label CreateCaption(string text)
                {
                    // Uses the same style lookup as the frames and entries, so a missing key or a
                    // resource that is not a Style fails when the form is built.
                    return new Label { Text = text, Style = FindStyle("LbStyle") };
                }

                private void AddField(Grid grid, string caption, Xamarin.Forms.View input, int row)
                {
                    grid.Children.Add(CreateCaption(caption), 0, row);
                    // The input is wrapped in a frame styled FrStyle and placed on the same row as
                    // its caption.
                    grid.Children.Add(new Frame { Style = FindStyle("FrStyle"), Content = input }, 1, row);
                }

                private void AddEntryField(Grid grid, string caption, int row)
                {
                    AddField(grid, caption, new Entry { Style = FindStyle("EnStyle") }, row);
                }

                private static Label CreateDirectionLabel(string text)
                {
                    return new Label
                    {
                        Text = text,
                        TextColor = Color.Black,
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                }

                /// <summary>
                /// Every checkbox is registered in the scope whether or not it gets a binding.
                /// </summary>
                private static CheckBox CreateTicketCheckBox(NameScope nameScope, string name, string isCheckedPath)
                {
                    var checkBox = new CheckBox { HorizontalOptions = LayoutOptions.CenterAndExpand };
                    if (isCheckedPath != null)
                        checkBox.SetBinding(CheckBox.IsCheckedProperty, isCheckedPath);
                    RegisterName(nameScope, name, checkBox);
                    return checkBox;
                }

                private static StackLayout CreateExpanderSection(NameScope nameScope, string visibilityPath, string expanderName, string title, DataTemplate contentTemplate)
                {
                    var titleLabel = new Label
                    {
                        Text = title,
                        FontSize = 30,
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    // Placed last in the horizontal header with EndAndExpand, so it is pushed to
                    // the right edge, next to the title.
                    var arrow = new Image
                    {
                        Source = "arrowdown.png",
                        HeightRequest = 60,
                        WidthRequest = 60,
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    };
                    // The binding looks up the nearest Expander ancestor; while its IsExpanded
                    // matches, the arrow is rotated 180 degrees to point up, and the trigger
                    // undoes this when the match ends.
                    var expandedTrigger = new DataTrigger(typeof(Image))
                    {
                        Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                        Value = "True"
                    };
                    expandedTrigger.Setters.Add(new Setter { Property = VisualElement.RotationProperty, Value = 180d });
                    arrow.Triggers.Add(expandedTrigger);

                    var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                    header.Children.Add(titleLabel);
                    header.Children.Add(arrow);

                    // ContentTemplate defers building the ticket form until the template is
                    // instantiated, rather than creating it here.
                    var expander = new Expander
                    {
                        BackgroundColor = Color.White,
                        Header = header,
                        ContentTemplate = contentTemplate
                    };
                    // Registered under expandableViewAvia or expandableViewZhd, so each expander
                    // can be found by name from the form's content.
                    RegisterName(nameScope, expanderName, expander);

                    // The gray background and 1-unit top and bottom padding draw thin separator
                    // lines above and below the white expander.
                    var section = new StackLayout
                    {
                        Padding = new Thickness(0, 1, 0, 1),
                        BackgroundColor = Color.Gray,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    // The path is resolved against the BindingContext this layout inherits from
                    // its parents.
                    section.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
                    section.Children.Add(expander);
                    return section;
                }

                private static void RegisterName(NameScope nameScope, string name, Element element)
                {
                    ((INameScope)nameScope).RegisterName(name, element);
                    // A StyleId that is already set is kept; otherwise the registered name fills
                    // it in.
                    if (element.StyleId == null)
                        element.StyleId = name;
                }

                private Style FindStyle(string key)
                {
                    // A key defined in the page's own resources takes priority. Otherwise the
                    // application's dictionary is indexed directly, and each result is cast to
                    // Style.
                    if (root is VisualElement page && page.Resources.TryGetValue(key, out object pageValue))
                        return (Style)pageValue;
                    return (Style)Application.Current.Resources[key];
                }
            }
        }
    }
}
