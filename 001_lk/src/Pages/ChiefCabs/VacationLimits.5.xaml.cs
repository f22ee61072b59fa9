using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.ChiefCabs {
	public partial class VacationLimits : ContentPage {
		private sealed partial class rx {
			/// <summary>
			/// Builds one row of the limits list: a StackLayout holding a 7-column grid, one
			/// equal-width column per bound field, with a divider under the cells.
			/// </summary>
			internal object LoadDataTemplate () {
				var layout = new StackLayout { Spacing = 0 };

				var grid = new Grid { RowSpacing = 0 };
				grid.SetBinding (VisualElement.BackgroundColorProperty, "Color");
				// Rows 0 and 2 are fixed at one unit; the labels sit in the auto-sized row 1, and
				// row 2 holds the divider.
				grid.RowDefinitions.Add (new RowDefinition { Height = 1 });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add (new RowDefinition { Height = 1 });
				for (int column = 0; column < 7; column++)
					grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

				AddLabel (grid, 0, "CanBeUsedFromDate");
				AddLabel (grid, 1, "CanBeUsedForDate");
				AddLabel (grid, 2, "StartUsing");
				AddLabel (grid, 3, "EndUsing");
				AddLabel (grid, 4, "LimitsCount");
				AddLabel (grid, 5, "Using");
				AddLabel (grid, 6, "LimitsRemain");

				var divider = new BoxView {
					BackgroundColor = Color.FromHex ("#B3B3B3"),
					HeightRequest = 1
				};
				Grid.SetRow (divider, 2);
				Grid.SetColumn (divider, 0);
				// Spans all 7 columns so the divider runs under the whole row; the span must match
				// the column count above.
				Grid.SetColumnSpan (divider, 7);
				grid.Children.Add (divider);

				layout.Children.Add (grid);
				return layout;
			}

			private void AddLabel (Grid grid, int column, string path) {
				var label = new Label ();
				Grid.SetRow (label, 1);
				Grid.SetColumn (label, column);
				label.Style = FindStyle ("smallLabelStyle");
				label.SetBinding (Label.TextProperty, path);
				grid.Children.Add (label);
			}

			/// <summary>
			/// Checks parentValues in order, so a nearer element's resources win over the
			/// application's; returns null when the key is found nowhere or is not a Style.
			/// </summary>
			private Style FindStyle (string key) {
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
							return value as Style;
						if (parent is Application application && application.Resources != null && application.Resources.TryGetValue (key, out var appValue))
							return appValue as Style;
					}
				}
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out var currentValue))
					return currentValue as Style;
				return null;
			}
		}
	}
}
