/*
 * Builds, in code, the row view for each absence item: a white grid inside a rounded frame,
 * wrapped in a soft drop shadow and returned as a ViewCell. Before building, it looks up the
 * status colour converter under the key "RSCC", first in the resources of each parent element and
 * then in the application resources. The row binds the item's UserName, Stage, Decision,
 * TimeCreate and Status properties, and Status drives both the text and the colour of the left
 * strip.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static lk.Pages.Employer.MyView.EntrySugView;
using Sharpnado.Shades;
using Xamarin.Forms;

namespace lk.Pages.Employer
{
    public partial class AbsencePage : ContentPage, IDataLoader
    {
        private sealed partial class AbsenceItemTemplate
        {
            /// <summary>
            /// Must be assigned before LoadDataTemplate runs, because the loop reads it without a
            /// null check; entries are tried in array order and any that are not VisualElements are
            /// skipped.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call creates a new view tree, so no controls are shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Color secondaryTextColor = Color.FromHex("#5E6A7A");

                IValueConverter statusColorConverter = null;
                foreach (object parent in parentValues)
                {
                    // The first parent whose Resources hold the key wins, and break stops the
                    // search so that a nearer definition takes priority over later ones.
                    if (parent is VisualElement element && element.Resources.TryGetValue("RSCC", out object resource))
                    {
                        statusColorConverter = (IValueConverter)resource;
                        break;
                    }
                }
                // If no parent and no application resource holds the key, the converter stays null
                // and the strip's colour binding gets the raw Status value with no conversion.
                if (statusColorConverter == null && Application.Current != null && Application.Current.Resources.TryGetValue("RSCC", out object appResource))
                {
                    statusColorConverter = (IValueConverter)appResource;
                }

                Grid grid = new Grid
                {
                    BackgroundColor = Color.White
                };
                // Fixed columns take 4 + 80 = 84 units; the three star columns for name, stage and
                // decision split what remains, after column spacing, into equal shares.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

                // The -5 top and bottom margin cancels the frame's 5-unit vertical padding, so the
                // strip reaches the frame's top and bottom edges.
                BoxView statusBar = new BoxView
                {
                    Margin = new Thickness(0, -5, 0, -5)
                };
                statusBar.SetBinding(BoxView.ColorProperty, new Binding("Status", converter: statusColorConverter));
                // No column is set, so the strip stays in column 0, the 4-unit column.
                grid.Children.Add(statusBar);

                Label userNameLabel = new Label
                {
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                userNameLabel.SetBinding(Label.TextProperty, "UserName");
                Grid.SetColumn(userNameLabel, 1);
                grid.Children.Add(userNameLabel);

                Label stageLabel = new Label
                {
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                stageLabel.SetBinding(Label.TextProperty, "Stage");
                Grid.SetColumn(stageLabel, 2);
                grid.Children.Add(stageLabel);

                Label decisionLabel = new Label
                {
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                decisionLabel.SetBinding(Label.TextProperty, "Decision");
                Grid.SetColumn(decisionLabel, 3);
                grid.Children.Add(decisionLabel);

                StackLayout infoLayout = new StackLayout
                {
                    Padding = new Thickness(0, 10, 5, 10),
                    Spacing = 0
                };
                Grid.SetColumn(infoLayout, 4);

                Label dateLabel = new Label
                {
                    TextColor = secondaryTextColor,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End
                };
                // The format gives a two-digit day, month and year separated by dots.
                dateLabel.SetBinding(Label.TextProperty, new Binding("TimeCreate", stringFormat: "{0:dd.MM.yy}"));
                infoLayout.Children.Add(dateLabel);

                Label statusLabel = new Label
                {
                    TextColor = secondaryTextColor,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = 13
                };
                statusLabel.SetBinding(Label.TextProperty, "Status");
                infoLayout.Children.Add(statusLabel);

                grid.Children.Add(infoLayout);

                Frame frame = new Frame
                {
                    CornerRadius = 10f,
                    Margin = new Thickness(2, 10, 2, 10),
                    Padding = new Thickness(10, 5, 10, 5),
                    HasShadow = false,
                    Content = grid
                };

                // The frame's own shadow is off, so the only shadow is this single black shade at
                // 0.1 opacity, offset 2 units down.
                Shadows shadows = new Shadows
                {
                    CornerRadius = 15,
                    Shades = new ReadOnlyCollection<Shade>(new List<Shade>
                    {
                        new Shade
                        {
                            Offset = new Point(0, 2),
                            Opacity = 0.1,
                            Color = Color.Black
                        }
                    }),
                    Content = frame
                };

                // The shadow wrapper, not the frame, is the cell's root view, so the shade is
                // drawn around the whole row.
                ViewCell viewCell = new ViewCell
                {
                    View = shadows
                };
                return viewCell;
            }
        }
    }
}
