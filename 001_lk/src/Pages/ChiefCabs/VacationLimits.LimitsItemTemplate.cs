/*
 * Each read of the template property returns a new DataTemplate, and each instantiation builds a
 * fresh grid whose labels bind to properties of the item in their BindingContext.
 */
using Xamarin.Forms;

namespace lk.Pages.ChiefCabs
{
    public partial class VacationLimits : ContentPage
    {
        // Row layout for one vacation limit: code, name, count, used, remain and a separator line
        public DataTemplate LimitsItemTemplate => new DataTemplate(() =>
        {
            // Zero row spacing keeps the divider directly under the text row with no gap.
            var grid = new Grid { RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // A fixed 1-unit row matches the separator's HeightRequest.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            // The star column takes whatever width remains after the fixed 30 + 3 × 55 = 195
            // units.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            grid.Children.Add(CreateLimitLabel("Code"), 0, 0);
            grid.Children.Add(CreateLimitLabel("Name"), 1, 0);
            grid.Children.Add(CreateLimitLabel("Count"), 2, 0);
            grid.Children.Add(CreateLimitLabel("Used"), 3, 0);
            grid.Children.Add(CreateLimitLabel("Remain"), 4, 0);

            var separator = new BoxView
            {
                BackgroundColor = Color.FromRgb(179, 179, 179),
                HeightRequest = 1
            };
            // Columns 0 to 5 and rows 1 to 2 place the divider across all five columns in the
            // second row only.
            grid.Children.Add(separator, 0, 5, 1, 2);

            var stack = new StackLayout { Spacing = 0 };
            stack.Children.Add(grid);
            return stack;
        });

        private static Label CreateLimitLabel(string path)
        {
            var label = new Label();
            // The dynamic resource is looked up by key, so the style follows later changes to
            // "labelStyle".
            label.SetDynamicResource(VisualElement.StyleProperty, "labelStyle");
            label.SetBinding(Label.TextProperty, new Binding(path));
            return label;
        }
    }
}
