/*
 * Shows one mission order as a single rounded card inside a carousel. The left half stacks the
 * order number, status and date, and the right half splits the reconciliation address into up to
 * three centred lines. The constructor only stores the order and turns a null address into an
 * empty string. The card is built later, from OnSizeAllocated, and is rebuilt whenever the
 * allocated size changes to a positive width and height. A transparent button laid over the number
 * and status rows pushes an info page for the same order.
 */
using System;
using System.Collections.ObjectModel;
using lk.Core;
using lk.Models;
using lk.Pages.Mission.ExpenseReport.Page;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EROrdView : ContentView
    {
        MissOrder model;
        Grid grid;
        Grid grid2;
        ContentView cv_s1, cv_s2;
        Button btn_next;
        ContentView cv_btn_next;
        Button btn_info_kom;
        Label Date_label;

        Color bgColor1 = Color.White,
            bgColor2 = Color.White;
        Color DateColor = Color.FromHex("#bbb");
        public EROrdView(MissOrder model)
        {
            InitializeComponent();
            this.model = model;
            // A null address becomes "" so that the Split call in CarouselDataView gets a string
            // to split.
            this.model.Reconciliation_Address = string.IsNullOrEmpty(this.model.Reconciliation_Address) ? "" : this.model.Reconciliation_Address;
        }

        /// <summary>
        /// Each call creates new controls and reassigns the grid, cv_s1, cv_s2, Date_label and
        /// btn_info_kom fields. It then replaces the carousel's ItemsSource, so the previous card
        /// is dropped rather than updated.
        /// </summary>
        void CarouselDataView(MissOrder model)
        {
            Color color_line = Color.FromHex("#EEEEEE");
            grid = new Grid
            {
                ColumnDefinitions = {
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                    },
                RowDefinitions = {
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)}
                    },
                ColumnSpacing = 0,
                Margin = new Thickness(1)
            };

            Label number_label = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#6397C4"),
                Text = "№ " + model.Number
            };

            Label status_label = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#666666"),
                Text = model.Status
            };

            // The quoted dots in the format string are written as literal '.' characters, so the
            // date reads day.month.year with a four-digit year whatever the culture's date
            // separator is.
            Date_label = new Label
            {
                FontSize = 12,
                TextColor = DateColor,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 0),
                Text = model.Date.ToString("dd'.'MM'.'yyyy")
            };

            Grid grid_inf_1 = new Grid
            {
                ColumnDefinitions = {
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                    },
                RowDefinitions = {
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                    },
                RowSpacing = 0
            };

            grid_inf_1.Children.Add(number_label, 0, 0);
            grid_inf_1.Children.Add(status_label, 0, 1);
            grid_inf_1.Children.Add(Date_label, 0, 2);

            Grid grid_recl = new Grid
            {
                ColumnDefinitions = {
                        new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                    },
                RowDefinitions = {
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                    },
                RowSpacing = 0
            };

            Label recladr1 = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Label recladr2 = new Label
            {
                FontSize = 16,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Label recladr3 = new Label
            {
                FontSize = 16,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.Center
            };

            // The address is split on single spaces. For "ab cd ef gh", the lines read "AB", "cd"
            // and "ef", and "gh" is not shown. Two spaces in a row yield an empty part, which
            // takes up one of the three lines.
            var addr = model.Reconciliation_Address.Split(' ');
            // With fewer than three parts, the index that is out of range throws and the empty
            // catch ends the assignments. Labels filled before that point keep their text and the
            // rest stay blank. An empty address gives a single "" part, so all three lines are
            // blank.
            try
            {
                recladr1.Text = addr[0].ToUpper();
                recladr2.Text = addr[1];
                recladr3.Text = addr[2];
            }
            catch {}

            grid_recl.Children.Add(recladr1, 0, 0);
            grid_recl.Children.Add(recladr2, 0, 1);
            grid_recl.Children.Add(recladr3, 0, 2);

            btn_info_kom = new Button
            {
                BackgroundColor = Color.Transparent
            };
            btn_info_kom.Clicked += btn_info_kom_Clicked;

            // The button is added after the labels, so it is drawn above them. Spanning rows 0 and
            // 1 makes a tap on the number or status open the info page, while the date row is not
            // covered.
            grid_inf_1.Children.Add(btn_info_kom, 0, 0);
            Grid.SetRowSpan(btn_info_kom, 2);

            cv_s1 = new ContentView
            {
                BackgroundColor = bgColor1,
                Padding = new Thickness(15, 10, 0, 10),
                Content = grid_inf_1
            };
            grid.Children.Add(cv_s1, 0, 0);

            cv_s2 = new ContentView
            {
                BackgroundColor = bgColor1,
                Padding = new Thickness(0, 10, 15, 10),
                Content = grid_recl
            };
            grid.Children.Add(cv_s2, 1, 0);


            ContentView contentView = new ContentView();

            Frame frame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex("#b3b3b3"),
                CornerRadius = 15,
                Padding = new Thickness(0),
                Margin = new Thickness(8, 8, 8, 8),

            };
            contentView.Content = frame;

            frame.Content = grid;

            // The carousel gets exactly one item: the ContentView that wraps the framed grid.
            var carouselItems = new ObservableCollection<Xamarin.Forms.View> { contentView };
            carousel.ItemsSource = carouselItems;
        }

        void Next_Page_carousel(object sender, EventArgs e)
        {
            carousel.SelectedIndex = 1;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The guard skips layout passes that repeat the last size. Because both fields start
            // at 0, the first positive allocation triggers the build. A size of zero is still
            // recorded, so a later return to the earlier size builds the card again.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                if (width > 0 && height > 0)
                {
                    // Any exception during the build is swallowed, which leaves the carousel with
                    // whatever items it had before.
                    try
                    {
                        CarouselDataView(model);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// These fields hold the last size seen by OnSizeAllocated and are read only by its guard.
        /// </summary>
        double width;
        double height;


        async void btn_info_kom_Clicked(object sender, EventArgs e)
        {
            // The second Helper.Blocking call runs only after PushAsync's task completes. If the
            // push throws, that call is skipped, and because the handler is async void, the
            // exception is not returned to the caller.
            Helper.Blocking(sender, false);
            await Navigation.PushAsync(new EROrderInfoPage(model));
            Helper.Blocking(sender, true);
        }
    }
}
