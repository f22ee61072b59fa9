/*
 * Builds in code the view tree for one mission entry in a list: a rounded card showing number,
 * route type, status, date and the FioF/FioI/FioO values, wrapped in a SwipeView whose right-side
 * panel holds confirm, documents and cancel buttons. Text and visibility bind to the entry's own
 * BindingContext, while every command binds through ViewModelBinding to the nearest ancestor whose
 * context is MissListPageVM. Most commands receive the entry itself as their parameter. Select
 * mode is handled by two elements reading the same IsSelectMode flag: the swipe view and a
 * transparent overlay that catches taps for ButtonSelectCommand.
 */
using lk.Converters;
using lk.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    public partial class MissListPage : ContentPage
    {
        /// <summary>
        /// Each call builds a completely new tree and shares no elements between calls. The root
        /// Grid stacks the swipe view and the select overlay in the same row, and because the
        /// overlay is added last it is drawn on top of the card.
        /// </summary>
        private static object LoadMissionItemTemplate()
        {
            // Accent colour fills the confirm and documents buttons, the title and the selected
            // marker; grayColor is used for both the cancel button and the card border.
            var accentColor = Color.FromHex("#6397C4");
            var textColor = Color.FromHex("#666666");
            var grayColor = Color.FromHex("#B3B3B3");

            var root = new Grid();

            var swipeView = new SwipeView
            {
                StyleId = "SampleSwipeView",
                Threshold = 250,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRow(swipeView, 0);
            // Enabled state comes from the view model's IsSelectMode passed through
            // InverseBoolConverter, while the select overlay further down binds the same flag with
            // no converter.
            swipeView.SetBinding(VisualElement.IsEnabledProperty, ViewModelBinding("IsSelectMode", new InverseBoolConverter()));

            // A 2x2 panel built from two 50-high rows and two equal columns. The header sits at
            // row 0, column 0. Confirm is at row 1, column 0, documents at row 0, column 1, and
            // cancel at row 1, column 1, following the row and column arguments given to
            // CreateActionButton.
            var actionsGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 20, 20, 20),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = 50 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var headerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 0
            };
            Grid.SetRow(headerStack, 0);
            Grid.SetColumn(headerStack, 0);

            // The "№" sign is a separate fixed label, so the Number binding supplies only the
            // value itself.
            var numberRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            numberRow.Children.Add(new Label { Text = "№", TextColor = textColor, FontSize = 15 });
            var numberLabel = new Label { TextColor = textColor, FontSize = 15 };
            numberLabel.SetBinding(Label.TextProperty, "Number");
            numberRow.Children.Add(numberLabel);
            headerStack.Children.Add(numberRow);

            var routeRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            // The whole "(RouteType)" group is hidden when the entry's IsHasRoute is false, and
            // the brackets are fixed labels placed around the bound text.
            routeRow.SetBinding(VisualElement.IsVisibleProperty, "IsHasRoute");
            routeRow.Children.Add(new Label { Text = "(", TextColor = textColor, FontSize = 12 });
            var routeLabel = new Label { TextColor = textColor, FontSize = 12 };
            routeLabel.SetBinding(Label.TextProperty, "RouteType");
            routeRow.Children.Add(routeLabel);
            routeRow.Children.Add(new Label { Text = ")", TextColor = textColor, FontSize = 12 });
            headerStack.Children.Add(routeRow);

            actionsGrid.Children.Add(headerStack);

            var confirmButton = CreateActionButton("ButtonConfirmCommand", Color.White, accentColor, 1, 0);
            // The confirm caption comes from the entry's ButtonText, whereas the other two buttons
            // get fixed captions below.
            confirmButton.SetBinding(Button.TextProperty, "ButtonText");
            actionsGrid.Children.Add(confirmButton);

            var docsButton = CreateActionButton("ButtonDocsCommand", Color.WhiteSmoke, accentColor, 0, 1);
            docsButton.Text = "Документы";
            actionsGrid.Children.Add(docsButton);

            var cancelButton = CreateActionButton("ButtonCancelCommand", Color.WhiteSmoke, grayColor, 1, 1);
            cancelButton.Text = "Отменить";
            actionsGrid.Children.Add(cancelButton);

            // In Reveal mode, swiping exposes the panel beneath the card without running any
            // command. A single SwipeItemView carries the whole actions grid as one item.
            var swipeItems = new SwipeItems { Mode = SwipeMode.Reveal };
            swipeItems.Add(new SwipeItemView { Content = actionsGrid });
            swipeView.RightItems = swipeItems;

            // Columns 0 and 1 split the free width equally between the info and name blocks. The
            // Auto column 2 is shared by the dots grid and the selected marker.
            var cardGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 0, 0, 0),
                Margin = new Thickness(0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // Four rows hold the title, route type, status and date. Only the route-type row is
            // Star-sized and takes any spare height.
            var infoGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 3,
                Padding = new Thickness(0, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetColumn(infoGrid, 0);

            var titleRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 3,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(titleRow, 0);
            // Tapping the title row runs ButtonInfoCommand on the page view model, passing the
            // entry itself.
            var infoTap = new TapGestureRecognizer();
            infoTap.SetBinding(TapGestureRecognizer.CommandProperty, ViewModelBinding("ButtonInfoCommand"));
            infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            titleRow.GestureRecognizers.Add(infoTap);
            titleRow.Children.Add(new Label { Text = "№", TextColor = accentColor, FontSize = 18 });
            var titleNumberLabel = new Label { TextColor = accentColor, FontSize = 18 };
            titleNumberLabel.SetBinding(Label.TextProperty, "Number");
            titleRow.Children.Add(titleNumberLabel);
            infoGrid.Children.Add(titleRow);

            infoGrid.Children.Add(CreateBoundLabel("RouteType", accentColor, 14, 1));
            infoGrid.Children.Add(CreateBoundLabel("Status", textColor, 18, 2));
            // If Date is a DateTime, the format gives a zero-padded day and month and a four-digit
            // year separated by dots. For a string value the format has no effect.
            infoGrid.Children.Add(CreateBoundLabel("Date", Color.FromHex("#BBBBBB"), 14, 3, "{0:dd.MM.yyyy}"));
            cardGrid.Children.Add(infoGrid);

            var nameGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetColumn(nameGrid, 1);

            // The three values stack in rows 0–2 and are pushed to the right edge. Only the first
            // row uses the larger 18 font.
            var lastNameLabel = CreateBoundLabel("FioF", textColor, 18, 0);
            lastNameLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            nameGrid.Children.Add(lastNameLabel);
            var firstNameLabel = CreateBoundLabel("FioI", textColor, 14, 1);
            firstNameLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            nameGrid.Children.Add(firstNameLabel);
            var middleNameLabel = CreateBoundLabel("FioO", textColor, 14, 2);
            middleNameLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            nameGrid.Children.Add(middleNameLabel);
            cardGrid.Children.Add(nameGrid);

            // This parameter binds to the containing SwipeView found by walking up the tree, so
            // ButtonOpenSwipeCommand receives that view rather than the entry.
            var openSwipeGrid = CreateDotsGrid();
            var openSwipeTap = new TapGestureRecognizer();
            openSwipeTap.SetBinding(TapGestureRecognizer.CommandProperty, ViewModelBinding("ButtonOpenSwipeCommand"));
            openSwipeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                new Binding(".", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(SwipeView))));
            openSwipeGrid.GestureRecognizers.Add(openSwipeTap);
            cardGrid.Children.Add(openSwipeGrid);

            // Also placed in column 2 and added after the dots grid, so when the entry's
            // IsSelected is true this filled, rounded strip covers those dots. It carries its own
            // new dots grid, on which the column 2 value set inside CreateDotsGrid has no effect
            // because the parent is a Frame, not a Grid.
            var selectedFrame = new Frame
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = accentColor,
                WidthRequest = 30,
                Padding = new Thickness(0),
                CornerRadius = 15,
                Content = CreateDotsGrid()
            };
            Grid.SetColumn(selectedFrame, 2);
            selectedFrame.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
            cardGrid.Children.Add(selectedFrame);

            // The fixed height of 130 and corner radius of 15 match the select overlay, so the
            // overlay lines up with the card's size and shape.
            var cardFrame = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                IsClippedToBounds = true,
                HasShadow = false,
                HeightRequest = 130,
                CornerRadius = 15,
                BorderColor = grayColor,
                BackgroundColor = Color.White,
                Content = cardGrid
            };

            var cardStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(20, 10, 20, 5)
            };
            cardStack.Children.Add(cardFrame);
            // The card is wrapped in a padded StackLayout, which leaves 20 units at each side and
            // a gap above and below every list entry.
            swipeView.Content = cardStack;
            root.Children.Add(swipeView);

            // The overlay is fully transparent and appears only while IsSelectMode is true. Lying
            // above the swipe view, it takes the taps that would otherwise reach the card and the
            // dots.
            var selectOverlay = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                IsClippedToBounds = true,
                HasShadow = false,
                HeightRequest = 130,
                CornerRadius = 15,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(selectOverlay, 0);
            selectOverlay.SetBinding(VisualElement.IsVisibleProperty, ViewModelBinding("IsSelectMode"));
            var selectTap = new TapGestureRecognizer();
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, ViewModelBinding("ButtonSelectCommand"));
            // ButtonSelectCommand receives the entry, so the view model can toggle that entry's
            // selection.
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            selectOverlay.GestureRecognizers.Add(selectTap);
            root.Children.Add(selectOverlay);

            return root;
        }

        /// <summary>
        /// The path is resolved on the BindingContext of the first ancestor whose context is a
        /// MissListPageVM, not on the entry. This lets commands and IsSelectMode come from the page
        /// while labels bind to the entry. A null converter leaves the value unchanged.
        /// </summary>
        private static Binding ViewModelBinding(string path, IValueConverter converter = null)
        {
            return new Binding(path, converter: converter,
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MissListPageVM)));
        }

        /// <summary>
        /// The button's text is not set here, so callers assign it or bind it. The command resolves
        /// on the page view model and the parameter is the entry itself.
        /// </summary>
        private static Button CreateActionButton(string commandPath, Color textColor, Color backgroundColor, int row, int column)
        {
            var button = new Button
            {
                TextColor = textColor,
                BackgroundColor = backgroundColor,
                CornerRadius = 20,
                FontSize = 11,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRow(button, row);
            Grid.SetColumn(button, column);
            button.SetBinding(Button.CommandProperty, ViewModelBinding(commandPath));
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return button;
        }

        /// <summary>
        /// The label binds to the entry, and a null stringFormat shows the value unformatted. Only
        /// the row is set, so the label stays in column 0 of its parent grid.
        /// </summary>
        private static Label CreateBoundLabel(string path, Color textColor, double fontSize, int row, string stringFormat = null)
        {
            var label = new Label { TextColor = textColor, FontSize = fontSize };
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: stringFormat));
            Grid.SetRow(label, row);
            return label;
        }

        /// <summary>
        /// Returns a new grid on every call, so the card and the selected marker each hold their
        /// own instance, since one element cannot be shown under two parents. Column 2 is preset
        /// for when the parent is the card grid.
        /// </summary>
        private static Grid CreateDotsGrid()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                RowSpacing = 0,
                WidthRequest = 30,
                Padding = new Thickness(0, 10),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetColumn(grid, 2);

            var dots = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            // The three bullets stack vertically in the StackLayout in the order they are added.
            for (int row = 0; row < 3; row++)
            {
                var dot = new Label
                {
                    Text = "•",
                    TextColor = Color.LightGray,
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(dot, row);
                dots.Children.Add(dot);
            }
            grid.Children.Add(dots);
            return grid;
        }
    }
}
