/*
 * Builds the rail and air ticket forms for ThirdStep in code rather than XAML. Each form is a
 * vertical stack: first an outbound grid of caption and input rows, then a return grid inside a
 * panel whose visibility is bound to a boolean on the page's binding context. Every row goes
 * through AddField, which puts a styled label in the left column and a framed input in the right
 * one. Styles are looked up by key in the page resources first and then in the application
 * resources.
 */
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using lk.Models;
using lk.Pages;

namespace lk.Pages.Mission.SendMission
{
    public partial class ThirdStep : ContentPage
    {
        private StackLayout CreateRailwayTripTemplate()
        {
            // The rail outbound grid has eight rows, 0 to 7, and the return grid has seven,
            // because the return trip has no extra-information row. Each count passed to
            // CreateTripGrid equals the number of AddField calls made on that grid.
            var outboundGrid = CreateTripGrid(8);
            AddField(outboundGrid, 0, "Откуда отправление(*)", CreateEntry());
            AddField(outboundGrid, 1, "Куда направляется(*)", CreateEntry());
            AddField(outboundGrid, 2, "Дата отправления ЖД(*)", new DatePicker());
            AddField(outboundGrid, 3, "Время выезда(*)", new TimePicker());
            AddField(outboundGrid, 4, "Тип вагона(*)", CreatePicker("Тип вагона", "Купе", "СВ", "Плацкарт", "Люкс", "Сидячий"));
            AddField(outboundGrid, 5, "Полка(*)", CreatePicker("Полка", "Нижняя полка", "Верхняя полка"));
            AddField(outboundGrid, 6, "Питание(*)", CreatePicker("Питание", "С питанием", "Без питания"));
            AddField(outboundGrid, 7, "Дополнительная информация ЖД", CreateEntry());

            var outbound = new StackLayout { Padding = new Thickness(5) };
            outbound.Children.Add(outboundGrid);

            var returnGrid = CreateTripGrid(7);
            AddField(returnGrid, 0, "Откуда отправление обратно(*)", CreateEntry());
            AddField(returnGrid, 1, "Куда направляется обратно(*)", CreateEntry());
            AddField(returnGrid, 2, "Дата отправления ЖД обратно(*)", new DatePicker());
            AddField(returnGrid, 3, "Время выезда обратно(*)", new TimePicker());
            AddField(returnGrid, 4, "Тип вагона обратно(*)", CreatePicker("Тип вагона", "Купе", "СВ", "Плацкарт", "Люкс", "Сидячий"));
            AddField(returnGrid, 5, "Полка обратно(*)", CreatePicker("Полка", "Нижняя полка", "Верхняя полка"));
            AddField(returnGrid, 6, "Питание обратно(*)", CreatePicker("Питание", "С питанием", "Без питания"));

            var returnContent = new StackLayout
            {
                Padding = new Thickness(5),
                BackgroundColor = Color.White
            };
            returnContent.Children.Add(returnGrid);

            // A one-unit top padding on a gray panel around white content draws a thin gray line
            // above the return section.
            var returnTrip = new StackLayout
            {
                Padding = new Thickness(0, 1, 0, 0),
                BackgroundColor = Color.Gray,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The path is resolved against the binding context this panel inherits from the page,
            // so the return section shows and hides as CheckZhDBack changes.
            returnTrip.SetBinding(VisualElement.IsVisibleProperty, "CheckZhDBack");
            returnTrip.Children.Add(returnContent);

            var root = new StackLayout();
            root.Children.Add(outbound);
            root.Children.Add(returnTrip);
            return root;
        }

        /// <summary>
        /// The air-ticket form, like the rail one: the outbound flight, then the return flight
        /// shown while CheckAviaBack is true.
        /// </summary>
        private StackLayout CreateAirTripTemplate()
        {
            // Outbound flights take five rows, the last being extra information, and return
            // flights take four.
            var outboundGrid = CreateTripGrid(5);
            AddField(outboundGrid, 0, "Откуда вылет(*)", CreateEntry());
            AddField(outboundGrid, 1, "Куда вылет(*)", CreateEntry());
            AddField(outboundGrid, 2, "Дата вылета(*)", new DatePicker());
            AddField(outboundGrid, 3, "Время вылета(*)", new TimePicker());
            AddField(outboundGrid, 4, "Дополнительная информация Авиа", CreateEntry());

            var returnGrid = CreateTripGrid(4);
            AddField(returnGrid, 0, "Откуда вылет обратно(*)", CreateEntry());
            AddField(returnGrid, 1, "Куда вылет обратно(*)", CreateEntry());
            AddField(returnGrid, 2, "Дата вылета обратно(*)", new DatePicker());
            AddField(returnGrid, 3, "Время вылета обратно(*)", new TimePicker());

            var returnTrip = new StackLayout { Padding = new Thickness(0, 1, 0, 0), BackgroundColor = Color.Gray };
            returnTrip.SetBinding(VisualElement.IsVisibleProperty, "CheckAviaBack");
            // This builds the same gray separator and white inner panel as the rail form, written
            // inline.
            returnTrip.Children.Add(new StackLayout { Padding = new Thickness(5), BackgroundColor = Color.White, Children = { returnGrid } });

            var root = new StackLayout();
            root.Children.Add(new StackLayout { Padding = new Thickness(5), Children = { outboundGrid } });
            root.Children.Add(returnTrip);
            return root;
        }

        /// <summary>
        /// Both columns are Star-sized, so label and input split the width equally, and Star rows
        /// share the grid height equally with 20 units of spacing between them.
        /// </summary>
        private static Grid CreateTripGrid(int rowCount)
        {
            var grid = new Grid { RowSpacing = 20 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            for (int i = 0; i < rowCount; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            return grid;
        }

        /// <summary>
        /// The label and its framed input share the given row, which must be below the grid's row
        /// count.
        /// </summary>
        private void AddField(Grid grid, int row, string caption, Xamarin.Forms.View input)
        {
            var label = new Label { Text = caption, Style = FindStyle("LbStyle") };
            Grid.SetColumn(label, 0);
            Grid.SetRow(label, row);
            grid.Children.Add(label);

            // The input is wrapped in a Frame so that FrStyle decorates every field the same way.
            var frame = new Frame { Style = FindStyle("FrStyle"), Content = input };
            Grid.SetColumn(frame, 1);
            Grid.SetRow(frame, row);
            grid.Children.Add(frame);
        }

        private Entry CreateEntry()
        {
            return new Entry { Style = FindStyle("EnStyle") };
        }

        /// <summary>
        /// Items are added in argument order, so for example "Купе" is at index 0 of the wagon-type
        /// picker, and the title shows while nothing is selected.
        /// </summary>
        private Picker CreatePicker(string title, params string[] items)
        {
            var picker = new Picker { Title = title, Style = FindStyle("PckStyle") };
            foreach (var item in items)
                picker.Items.Add(item);
            return picker;
        }

        private Style FindStyle(string key)
        {
            // The page's own dictionary wins when both dictionaries define the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            // If the key is missing here too, the ResourceDictionary indexer throws, and a
            // non-Style value makes the cast throw.
            return (Style)Application.Current.Resources[key];
        }
    }
}
