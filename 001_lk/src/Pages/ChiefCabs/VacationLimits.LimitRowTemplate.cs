/*
 * Builds the row template for a vacation limits list, where each row is a seven-column grid of
 * bound labels with a grey divider line underneath. BuildLimitRow creates each row, AddLimitLabel
 * places the labels in the grid's middle row, and FindStyle looks up their style in the page
 * resources first, then the application resources.
 */
using Xamarin.Forms;

namespace lk.Pages.ChiefCabs
{
    public partial class VacationLimits : ContentPage
    {
        /// <summary>
        /// Each read of this property creates a new DataTemplate, and BuildLimitRow runs every time
        /// content is made from it.
        /// </summary>
        private DataTemplate LimitRowTemplate => new DataTemplate(BuildLimitRow);

        private object BuildLimitRow()
        {
            var grid = new Grid
            {
                RowSpacing = 0
            };
            // The row background comes from the bound item's Color property.
            grid.SetBinding(VisualElement.BackgroundColorProperty, "Color");

            // The one-unit top row stays empty as a spacer, and the one-unit bottom row holds the
            // divider.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            // There are seven equal-width columns, one for each of the bound fields below.
            for (int i = 0; i < 7; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            AddLimitLabel(grid, 0, "CanBeUsedFromDate");
            AddLimitLabel(grid, 1, "CanBeUsedForDate");
            AddLimitLabel(grid, 2, "StartUsing");
            AddLimitLabel(grid, 3, "EndUsing");
            AddLimitLabel(grid, 4, "LimitsCount");
            AddLimitLabel(grid, 5, "Using");
            AddLimitLabel(grid, 6, "LimitsRemain");

            var divider = new BoxView
            {
                BackgroundColor = Color.FromRgb(179, 179, 179),
                HeightRequest = 1
            };
            Grid.SetRow(divider, 2);
            Grid.SetColumn(divider, 0);
            // The divider spans all seven columns, so it stretches across the full row.
            Grid.SetColumnSpan(divider, 7);
            grid.Children.Add(divider);

            var container = new StackLayout
            {
                Spacing = 0
            };
            container.Children.Add(grid);
            return container;
        }

        private void AddLimitLabel(Grid grid, int column, string path)
        {
            var label = new Label
            {
                Style = FindStyle("smallLabelStyle")
            };
            Grid.SetRow(label, 1);
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, path);
            grid.Children.Add(label);
        }

        private Style FindStyle(string key)
        {
            // If the key is missing, or its value is not a Style, the method returns null and the
            // label keeps its default style.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
