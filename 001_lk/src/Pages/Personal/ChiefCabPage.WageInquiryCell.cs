/*
 * Builds one list row that shows a person's record, bound by property name to whatever object the
 * cell's binding context supplies. A grid gives the left column to a name line stacked over a
 * lighter post line, then two fixed-width columns for contacts and a tab number, each centred
 * across both rows. A one-unit grey line below the grid separates rows. The method is static and
 * keeps no state, so each call yields new views.
 */
using Xamarin.Forms;

namespace lk.Pages.Personal
{
    public partial class ChiefCabPage : ContentPage
    {
        /// <summary>
        /// The binding context must expose FIO, Post, Contacts and TabNumber; a missing property
        /// leaves that label without text rather than throwing.
        /// </summary>
        private static ViewCell CreateWageInquiryCell()
        {
            var darkText = Color.FromHex("#777777");
            var lightText = Color.FromHex("#B3B3B3");

            // Both rows size to their text, and the first column takes whatever width the two
            // fixed 110-unit columns leave: on a 360-unit row it gets 140.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(110) },
                    new ColumnDefinition { Width = new GridLength(110) }
                }
            };

            var fioLabel = new Label
            {
                TextColor = darkText,
                FontSize = 12
            };
            fioLabel.SetBinding(Label.TextProperty, "FIO");
            Grid.SetRow(fioLabel, 0);
            Grid.SetColumn(fioLabel, 0);
            grid.Children.Add(fioLabel);

            var postLabel = new Label
            {
                TextColor = lightText,
                FontSize = 12
            };
            postLabel.SetBinding(Label.TextProperty, "Post");
            Grid.SetRow(postLabel, 1);
            Grid.SetColumn(postLabel, 0);
            grid.Children.Add(postLabel);

            var contactsLabel = new Label
            {
                TextColor = darkText,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            contactsLabel.SetBinding(Label.TextProperty, "Contacts");
            Grid.SetRow(contactsLabel, 0);
            // Spanning both rows lets the centred label sit midway beside the two-line name and
            // post block.
            Grid.SetRowSpan(contactsLabel, 2);
            Grid.SetColumn(contactsLabel, 1);
            grid.Children.Add(contactsLabel);

            var tabNumberLabel = new Label
            {
                TextColor = darkText,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            tabNumberLabel.SetBinding(Label.TextProperty, "TabNumber");
            Grid.SetRow(tabNumberLabel, 0);
            Grid.SetRowSpan(tabNumberLabel, 2);
            Grid.SetColumn(tabNumberLabel, 2);
            grid.Children.Add(tabNumberLabel);

            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = lightText
            };

            // The separator sits in the stack under the grid rather than in a grid cell, so it
            // runs the full row width.
            var stack = new StackLayout();
            stack.Children.Add(grid);
            stack.Children.Add(separator);

            return new ViewCell { View = stack };
        }
    }
}
