/*
 * Builds a tappable menu of absence types from the list returned by the web service, arranged as a
 * tree of shadowed cards. OnAppearing loads the flat list once and links each item to its parent
 * through a dictionary keyed by Id. It then passes every root item (null ParentId) to
 * CreateMenuItem. CreateMenuItem recurses: items with IsRequest true become frames that open
 * AbsencePage for their id, and other items become expanders holding their children. The
 * IsFirstLevel flag separates the styling of root views from nested ones.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using lk.Models.Employer;
using lk.Employer;
using lk.Pages.Employer.MyView;
using Sharpnado.Shades;

namespace lk.Pages.Employer
{
    public partial class AbsenceTypesPage : ContentPage
    {
        public AbsenceTypesPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The menu is built only once, so returning to the page keeps the existing views and
            // skips the service call; after a failed load the container is still empty, so the
            // next appearance tries again.
            if (conMenu.Children.Count > 0)
            {
                return;
            }

            indWait.IsVisible = true;

            try
            {
                var list = new Dictionary<int, ItemView>();

                foreach (var item in await WebService.GetAbsenceTypeList())
                {
                    var current = new ItemView(item);

                    // Add throws on a duplicate Id, which ends in the catch below, shows the alert
                    // and leaves the menu unbuilt.
                    list.Add(item.Id, current);

                    if (item.ParentId != null)
                    {
                        if (item.ParentId.Value > 0)
                        {
                            // A parent is found only if it appeared earlier in the returned list.
                            // A child listed before its parent, or one whose ParentId is zero,
                            // negative or unknown, is attached nowhere. Because its ParentId is
                            // not null, it is not shown as a root either.
                            if (list.TryGetValue(item.ParentId.Value, out ItemView parent))
                            {
                                parent.Children.Add(current);
                            }
                        }
                    }
                }

                var layout = new StackLayout();

                foreach (var item in list.Values)
                {
                    if (item.Model.ParentId == null)
                    {
                        var el = CreateMenuItem(item);
                        // CreateMenuItem returns null for a non-request item whose subtree
                        // produced no view, so such roots are left out.
                        if (el != null)
                        {
                            el.Margin = new Thickness(16, 5, 16, 5);
                            var shadow = new Shadows
                            {
                                CornerRadius = 15,
                                Shades = new List<Shade>
                                {
                                    new Shade
                                    {
                                        Offset = new Point(0, 5),
                                        Opacity = 0.1,
                                        Color = Color.Black
                                    }
                                }
                            };
                            shadow.Content = el;
                            layout.Children.Add(shadow);
                        }
                    }
                }

                conMenu.Children.Add(layout);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ошибка", $"{ex.Message}", "OK");
            }

            // Reached after both success and a handled error, so the wait indicator is always
            // hidden at the end.
            indWait.IsVisible = false;
        }

        /// <summary>
        /// Returns a card for a request item, an expander for a group, or null when nothing is
        /// shown. Calls from OnAppearing use the default true, and recursive calls pass false.
        /// </summary>
        Xamarin.Forms.View CreateMenuItem(ItemView cur, bool IsFirstLevel = true)
        {
            Xamarin.Forms.View result = null;

            // The id is copied into a local so the tap handler below captures this item's Id.
            var id = cur.Model.Id;

            if (cur.Model.IsRequest == true)
            {
                var main_frame = new Frame
                {
                    Padding = new Thickness(10, 10, 10, 10),
                    BackgroundColor = Color.FromHex("#EFF6FF"),
                    HasShadow = false,
                    CornerRadius = 10,
                    Margin = new Thickness(1, 0, 1, 1)
                };

                // Shows the Number followed by a period, for example a Number of 3 renders as
                // "3.".
                var title_lbl = new Label
                {
                    Text = cur.Model.Number + ".",
                    Padding = new Thickness(8, 0, 0, 0),
                    TextColor = Color.FromHex("#094FA3"),
                    FontSize = 14
                };

                var name_lbl = new Label
                {
                    Text = cur.Model.Name ?? "",
                    Padding = new Thickness(0, 0, 16, 0),
                    TextColor = Color.FromHex("#5E6A7A"),
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center
                };

                if (IsFirstLevel)
                {
                    name_lbl.TextColor = Color.Black;
                }


                var title_grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition
                        {
                            // The auto column sizes to the number label, and the star column gives
                            // the rest of the row to the name, so long names stay beside the
                            // number.
                            Width = GridLength.Auto
                        },
                        new ColumnDefinition
                        {
                            Width = GridLength.Star
                        }
                    }
                };
                title_grid.Children.Add(title_lbl, 0, 0);
                title_grid.Children.Add(name_lbl, 1, 0);


                main_frame.Content = title_grid;


                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += async (s, e) =>
                {
                    // Opens AbsencePage for the tapped absence type's id.
                    await Navigation.PushAsync(new AbsencePage(0, "", id));
                };
                main_frame.GestureRecognizers.Add(tap);


                if (IsFirstLevel)
                {
                    result = new Shadows
                    {
                        CornerRadius = 15,
                        Shades = new List<Shade>
                        {
                            new Shade
                            {
                                Offset = new Point(0, 5),
                                Opacity = 0.1,
                                Color = Color.Black
                            }
                        },
                        Content = main_frame
                    };
                    // Root request cards are white inside their shadow, while nested ones keep the
                    // light blue set above.
                    main_frame.BackgroundColor = Color.FromHex("#ffffff");
                }
                else
                {
                    result = main_frame;
                }
            }
            else
            {
                if (cur.Children.Count > 0)
                {
                    var stack = new StackLayout();

                    foreach (var item in cur.Children)
                    {
                        var el = CreateMenuItem(item, false);
                        if (el != null)
                        {
                            // A nested call returns a plain Frame only for request items, since
                            // groups come back as ExpanderView. Inside an expander that is itself
                            // nested, request rows are therefore indented 16 on the left.
                            if (el.GetType() == typeof(Frame) && !IsFirstLevel)
                            {
                                el.Margin = new Thickness(16, 0, 0, 0);
                            }
                            stack.Children.Add(el);
                        }
                    }

                    // A group whose children all returned null yields no expander, and the caller
                    // then drops it.
                    if (stack.Children.Count > 0)
                    {
                        var expander = new ExpanderView
                        {
                            Number_Title = cur.Model.Number,
                            Title = cur.Model.Name,
                            BodyContentTemplate = new DataTemplate(() => { return stack; })
                        };

                        // Nested expanders are restyled by looking up named elements inside
                        // ExpanderView's content (grey frame, padded body, grey title, padded
                        // title grid). This depends on that view declaring elements with these
                        // names and types.
                        if (!IsFirstLevel)
                        {
                            (expander.Content.FindByName("main_frame") as Frame).BackgroundColor = Color.FromHex("#F5F5F5");
                            (expander.Content.FindByName("BodyContentView") as ContentView).Padding = new Thickness(10, 10, 10, 10);
                            (expander.Content.FindByName("title_label") as Label).TextColor = Color.FromHex("#5E6A7A");
                            (expander.Content.FindByName("title_grid") as Grid).Padding = new Thickness(8, 0, 8, 0);

                            expander.Margin = new Thickness(0, 0, 0, 0);
                        }

                        result = expander;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tree node pairing one AbsenceTypes model with the child nodes attached to it while
        /// OnAppearing walks the service list.
        /// </summary>
        public class ItemView
        {
            public AbsenceTypes Model { get; }

            public List<ItemView> Children { get; set; }

            public ItemView(AbsenceTypes item)
            {
                Model = item;
                // Starts empty so OnAppearing can add children without null checks.
                Children = new List<ItemView>();
            }
        }
    }
}
