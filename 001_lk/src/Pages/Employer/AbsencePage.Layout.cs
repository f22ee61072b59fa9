/*
 * Builds the absence request page's whole visual tree in code rather than XAML. Shared styles are
 * created once, registered in Resources, and also passed straight to the helpers. An eight-row
 * header grid binds its values to properties of the page's binding context. Most sections start
 * hidden and are kept in fields, so other members of this partial class can show, fill or adjust
 * them after construction.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Sharpnado.Shades;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Employer
{
    public partial class AbsencePage : ContentPage, MyView.EntrySugView.IDataLoader
    {
        /// <summary>
        /// Each field is assigned once in InitializeComponent; accessing them before it runs yields
        /// null.
        /// </summary>
        private ScrollView mainScrollView;
        private Button tplButton;
        private Button tplButtonRed;
        private StackLayout tplTableRow;
        private Label tplInvalid;
        private lk.View.ActivityIndicatorView indWait;
        private StackLayout conMain;
        private Label headerTitle;
        private Shadows headerExists;
        /// <summary>
        /// These are the header grid's third and fourth rows, held as fields so the Status and
        /// Stage row heights can be changed apart from their captions and value stacks.
        /// </summary>
        private RowDefinition headerStatus;
        private RowDefinition headerStage;
        private Label L_status;
        private StackLayout SL_status;
        private Label L_stage;
        private StackLayout SL_stage;
        private StackLayout headerNew;
        private Shadows anket_shadow;
        private StackLayout anket;
        private StackLayout conDecision;
        private StackLayout conDecisionList;
        private StackLayout conDecisionComment;
        private Entry enDecisionComment;
        private StackLayout conDecisionInvolve;
        private MyView.EntrySugView enDecisionInvolve;
        private ListView lvDecisionInvolved;
        private Button bnDecisionInvolve;
        private StackLayout conInvolved;
        private StackLayout conInvolvedList;
        private StackLayout conRequestActions;
        private Shadows bnSendRequest;
        private Shadows bnRemoveRequest;
        private StackLayout conHistory;
        private ListView tabHstory;

        /// <summary>
        /// The button, row and label templates sit in an invisible stack, so they never appear
        /// themselves but are present in the tree as reference controls.
        /// </summary>
        private void InitializeComponent()
        {
            var accentColor = Color.FromHex("#094FA3");

            var headersLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#5E6A7A") },
                    new Setter { Property = Label.FontSizeProperty, Value = 16d },
                    new Setter { Property = Label.MarginProperty, Value = new Thickness(0, 10, 0, 0) },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
            var infoStackStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.MarginProperty, Value = new Thickness(0, 10, 0, 0) },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 1d }
                }
            };
            var infoLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#5E6A7A") },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };
            var mainBlockFrameStyle = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.MarginProperty, Value = new Thickness(16, 10, 16, 10) },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 10f },
                    new Setter { Property = Frame.PaddingProperty, Value = new Thickness(15) },
                    new Setter { Property = Frame.HasShadowProperty, Value = false }
                }
            };

            Resources = new ResourceDictionary
            {
                { "headers_label", headersLabelStyle },
                { "SL_info", infoStackStyle },
                { "info_label", infoLabelStyle },
                { "mainblock_frames", mainBlockFrameStyle },
                { "RSCC", new Converters.RequestStatusColorConverter() }
            };
            BackgroundColor = Color.FromHex("#EFF8FF");

            tplButton = new Button { Text = "Шаблон кнопки", BackgroundColor = Color.FromHex("#00487C"), TextColor = Color.White };
            tplButtonRed = new Button { Text = "Шаблон кнопки", BackgroundColor = Color.DarkRed, TextColor = Color.White };
            tplTableRow = new StackLayout { BackgroundColor = Color.LightSlateGray };
            tplInvalid = new Label { Text = "Шаблон не валидированных", BackgroundColor = Color.FromHex("#50FF0000") };
            var templates = new StackLayout
            {
                IsVisible = false,
                Children = { tplButton, tplButtonRed, tplTableRow, tplInvalid }
            };

            indWait = new lk.View.ActivityIndicatorView
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center
            };

            headerTitle = new Label
            {
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = accentColor,
                Padding = new Thickness(30, 10, 30, 10),
                TextColor = Color.White,
                IsVisible = false
            };

            headerStatus = new RowDefinition { Height = GridLength.Auto };
            headerStage = new RowDefinition { Height = GridLength.Auto };
            var headerGrid = new Grid
            {
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(10) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    headerStatus,
                    headerStage,
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            AddHeader(headerGrid, 0, "Дата подачи", headersLabelStyle);
            AddValue(headerGrid, 0, BoundLabel("TimeCreate", "{0:dd.MM.yy}"), infoStackStyle, infoLabelStyle);

            AddHeader(headerGrid, 1, "Время подачи", headersLabelStyle);
            AddValue(headerGrid, 1, BoundLabel("TimeCreate", "{0:H:mm}"), infoStackStyle, infoLabelStyle);

            L_status = AddHeader(headerGrid, 2, "Статус", headersLabelStyle);
            SL_status = AddValue(headerGrid, 2, BoundLabel("AbsenceStatus.Name"), infoStackStyle, infoLabelStyle);

            L_stage = AddHeader(headerGrid, 3, "Этап", headersLabelStyle);
            var stageName = new Span();
            stageName.SetBinding(Span.TextProperty, "AbsenceStage.AbsenceStage.Name");
            var stageRole = new Span();
            stageRole.SetBinding(Span.TextProperty, "AbsenceStage.Role.Caption");
            var stageLabel = new Label
            {
                FormattedText = new FormattedString { Spans = { stageName, new Span { Text = " - " }, stageRole } }
            };
            SL_stage = AddValue(headerGrid, 3, stageLabel, infoStackStyle, infoLabelStyle);

            AddHeader(headerGrid, 4, "Инициатор", headersLabelStyle);
            AddValue(headerGrid, 4, BoundLabel("OwnerName"), infoStackStyle, infoLabelStyle);

            AddHeader(headerGrid, 5, "Таб.номер", headersLabelStyle);
            AddValue(headerGrid, 5, BoundLabel("OwnerTabNum"), infoStackStyle, infoLabelStyle);

            AddHeader(headerGrid, 6, "Подразделение", headersLabelStyle);
            AddValue(headerGrid, 6, BoundLabel("OwnerPodrName"), infoStackStyle, infoLabelStyle);

            AddHeader(headerGrid, 7, "Должность", headersLabelStyle);
            AddValue(headerGrid, 7, BoundLabel("OwnerPost"), infoStackStyle, infoLabelStyle);

            headerExists = new Shadows
            {
                IsVisible = false,
                CornerRadius = 15,
                Shades = CreateShades(),
                Content = new Frame
                {
                    Style = mainBlockFrameStyle,
                    BackgroundColor = Color.FromHex("#F5F5F5"),
                    Content = headerGrid
                }
            };

            headerNew = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(16, 10, 16, 0),
                Children =
                {
                    new Label { Text = "Введите следующие данные:", FontAttributes = FontAttributes.Bold, TextColor = accentColor }
                }
            };

            anket = new StackLayout();

            conDecisionList = new StackLayout { Orientation = StackOrientation.Horizontal };

            enDecisionComment = new Entry();
            conDecisionComment = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    new Label { Text = "Комментарий", TextColor = accentColor, VerticalOptions = LayoutOptions.Center, FontSize = 16 },
                    enDecisionComment
                }
            };

            enDecisionInvolve = new MyView.EntrySugView();
            lvDecisionInvolved = new ListView
            {
                RowHeight = 30,
                ItemTemplate = CreateInvolvedItemTemplate()
            };
            bnDecisionInvolve = new Button
            {
                BackgroundColor = accentColor,
                TextColor = Color.White,
                CornerRadius = 10,
                Text = "involve"
            };
            bnDecisionInvolve.Clicked += bnDecisionInvolve_Clicked;
            conDecisionInvolve = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label { Text = "Привлечение к согласованию", TextColor = accentColor, VerticalOptions = LayoutOptions.Center, FontSize = 16 },
                    enDecisionInvolve,
                    lvDecisionInvolved,
                    bnDecisionInvolve
                }
            };

            conDecision = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 20, 0, 0),
                Children = { conDecisionList, conDecisionComment, conDecisionInvolve }
            };

            conInvolvedList = new StackLayout();
            conInvolved = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(5),
                Children =
                {
                    new Label { Text = "Привлечение к согласованию", FontAttributes = FontAttributes.Bold },
                    conInvolvedList
                }
            };

            anket_shadow = new Shadows
            {
                CornerRadius = 15,
                Shades = CreateShades(),
                IsVisible = false,
                Content = new Frame
                {
                    Style = mainBlockFrameStyle,
                    BackgroundColor = Color.White,
                    Content = new StackLayout { Children = { anket, conDecision, conInvolved } }
                }
            };

            bnSendRequest = CreateActionButton("Подать запрос", accentColor, LayoutOptions.StartAndExpand, bnSendRequest_Clicked);
            bnRemoveRequest = CreateActionButton("Удалить запрос", Color.FromHex("#E43131"), LayoutOptions.EndAndExpand, bnRemoveRequest_Clicked);
            conRequestActions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false,
                Margin = new Thickness(16, 5, 16, 20),
                Children = { bnSendRequest, bnRemoveRequest }
            };

            tabHstory = new ListView
            {
                HorizontalOptions = LayoutOptions.Center,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                HeightRequest = 360,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(new AbsenceItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate)
            };
            conHistory = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(16, -10, 16, 5),
                Children =
                {
                    new Label
                    {
                        Text = "История действий с запросом",
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Black,
                        Margin = new Thickness(16, 0, 16, 0)
                    },
                    tabHstory
                }
            };

            conMain = new StackLayout
            {
                BackgroundColor = Color.FromHex("#EFF8FF"),
                Children = { headerTitle, headerExists, headerNew, anket_shadow, conRequestActions, conHistory }
            };

            mainScrollView = new ScrollView
            {
                Content = new StackLayout { Children = { templates, indWait, conMain } }
            };

            Content = new ContentView { Content = mainScrollView };
        }

        private static Label BoundLabel(string path, string stringFormat = null)
        {
            var label = new Label();
            // With a null stringFormat the bound value is shown unformatted; the header binds
            // TimeCreate twice, with "{0:dd.MM.yy}" for the date and "{0:H:mm}" for the time.
            label.SetBinding(Label.TextProperty, path, stringFormat: stringFormat);
            return label;
        }

        private static Label AddHeader(Grid grid, int row, string text, Style style)
        {
            var label = new Label { Text = text, Style = style };
            // Captions go in column 0; column 1 is a fixed 10-unit gap and values go in column 2.
            grid.Children.Add(label, 0, row);
            return label;
        }

        private static StackLayout AddValue(Grid grid, int row, Label value, Style stackStyle, Style labelStyle)
        {
            // This replaces any style the caller already set on the label.
            value.Style = labelStyle;
            // The 1-unit grey BoxView under each value draws an underline.
            var stack = new StackLayout
            {
                Style = stackStyle,
                Children =
                {
                    value,
                    new BoxView { Color = Color.FromHex("#DBDBDB"), HeightRequest = 1 }
                }
            };
            grid.Children.Add(stack, 2, row);
            return stack;
        }

        private static IEnumerable<Shade> CreateShades()
        {
            // Each call builds a new list, so every Shadows gets its own shade: offset 5 down,
            // opacity 0.1.
            return new List<Shade>
            {
                new Shade { Offset = new Point(0, 5), Opacity = 0.1, Color = Color.Black }
            };
        }

        private static Shadows CreateActionButton(string text, Color color, LayoutOptions horizontalOptions, EventHandler tapped)
        {
            var tap = new TapGestureRecognizer();
            // The handler fires on a tap anywhere in the 130-wide frame, since the recognizer is
            // attached to the frame and not to its label.
            tap.Tapped += tapped;

            var frame = new Frame
            {
                BackgroundColor = color,
                CornerRadius = 10,
                Padding = new Thickness(15),
                WidthRequest = 130,
                HasShadow = false,
                Content = new Label
                {
                    Text = text,
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                }
            };
            frame.GestureRecognizers.Add(tap);

            return new Shadows
            {
                CornerRadius = 15,
                Shades = CreateShades(),
                HorizontalOptions = horizontalOptions,
                Content = frame
            };
        }
    }
}
