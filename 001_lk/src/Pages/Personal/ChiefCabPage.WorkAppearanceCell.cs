/*
 * Builds the row template for a list: a ViewCell whose vertical stack holds a five-column grid of
 * labels bound to the row's data item, followed by a thin grey rule. The name and post share the
 * first column in two rows, and four more values sit centred across both rows in the remaining
 * columns.
 */
using Xamarin.Forms;

namespace lk.Pages.Personal
{
    public partial class ChiefCabPage : ContentPage
    {
        private static ViewCell CreateWorkAppearanceCell()
        {
            var cell = new ViewCell();

            var container = new StackLayout();
            // The stack's height comes from the bound item's HeightRequest, so each data item must
            // expose that property to set its own row height.
            container.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");

            // Both rows are Auto-sized, and zero spacing keeps the post line right under the name.
            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Widths are 100 for name/post, then 40 each for Code, Time and CommTimeFond, and the
            // Star column gives Status whatever width is left.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var nameLabel = new Label
            {
                TextColor = Color.FromRgb(0x77, 0x77, 0x77),
                FontSize = 12
            };
            nameLabel.SetBinding(Label.TextProperty, "FIO");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            grid.Children.Add(nameLabel);

            var postLabel = new Label
            {
                TextColor = Color.FromRgb(0xB3, 0xB3, 0xB3),
                FontSize = 12
            };
            postLabel.SetBinding(Label.TextProperty, "Post");
            Grid.SetRow(postLabel, 1);
            Grid.SetColumn(postLabel, 0);
            grid.Children.Add(postLabel);

            // Columns 1 to 4 are filled in order, each label spanning both grid rows.
            grid.Children.Add(CreateCenteredLabel("Code", 1));
            grid.Children.Add(CreateCenteredLabel("Time", 2));
            grid.Children.Add(CreateCenteredLabel("CommTimeFond", 3));
            grid.Children.Add(CreateCenteredLabel("Status", 4));

            container.Children.Add(grid);

            // A BoxView one unit tall under the grid draws the divider between rows.
            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromRgb(0xB3, 0xB3, 0xB3)
            };
            container.Children.Add(separator);

            cell.View = container;
            return cell;
        }

        /// <summary>
        /// Places a label at row 0 with a row span of 2 so it covers the full height of the grid,
        /// and centres its text both ways in the column given.
        /// </summary>
        private static Label CreateCenteredLabel(string bindingPath, int column)
        {
            var label = new Label
            {
                TextColor = Color.FromRgb(0x77, 0x77, 0x77),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12
            };
            label.SetBinding(Label.TextProperty, bindingPath);
            Grid.SetRow(label, 0);
            Grid.SetRowSpan(label, 2);
            Grid.SetColumn(label, column);
            return label;
        }
    }
    
}
