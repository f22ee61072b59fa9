/*
 * Builds one list row template: the name over the post on the left, then the vacation period and
 * the limits in fixed-width columns, with a thin grey divider below. Every shown value comes from
 * a binding, so the cell stays empty until a row item becomes its binding context. The bindings
 * read properties named FIO, Post, VacationPeriod, AllLimits and HeightRequest from that item.
 */
using Xamarin.Forms;

namespace lk.Pages.Personal
{
    public partial class ChiefCabPage : ContentPage
    {
        /// <summary>
        /// Each call creates a new set of views, so no element is shared between rows.
        /// </summary>
        private static object CreateVacationLimitsCell()
        {
            var stack = new StackLayout();
            // Row height follows the bound item's HeightRequest, so each item can set its own
            // height.
            stack.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");

            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star column takes whatever width remains after the fixed 120 and 80. For
            // example, a 360-wide row leaves 160 for name and post.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            var fioLabel = new Label
            {
                TextColor = Color.FromHex("#777777"),
                FontSize = 12
            };
            fioLabel.SetBinding(Label.TextProperty, "FIO");
            Grid.SetRow(fioLabel, 0);
            Grid.SetColumn(fioLabel, 0);
            grid.Children.Add(fioLabel);

            var postLabel = new Label
            {
                TextColor = Color.FromHex("#B3B3B3"),
                FontSize = 12
            };
            postLabel.SetBinding(Label.TextProperty, "Post");
            Grid.SetRow(postLabel, 1);
            Grid.SetColumn(postLabel, 0);
            grid.Children.Add(postLabel);

            var vacationLabel = new Label
            {
                TextColor = Color.FromHex("#777777"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12
            };
            vacationLabel.SetBinding(Label.TextProperty, "VacationPeriod");
            Grid.SetRow(vacationLabel, 0);
            // Spanning both rows and using CenterAndExpand centres the value against the two-line
            // name and post block.
            Grid.SetRowSpan(vacationLabel, 2);
            Grid.SetColumn(vacationLabel, 1);
            grid.Children.Add(vacationLabel);

            var limitsLabel = new Label
            {
                TextColor = Color.FromHex("#777777"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12
            };
            limitsLabel.SetBinding(Label.TextProperty, "AllLimits");
            Grid.SetRow(limitsLabel, 0);
            Grid.SetRowSpan(limitsLabel, 2);
            Grid.SetColumn(limitsLabel, 2);
            grid.Children.Add(limitsLabel);

            stack.Children.Add(grid);
            // The one-unit-high box sits under the grid as the row divider.
            stack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#B3B3B3")
            });

            return new ViewCell { View = stack };
        }
    }
}
