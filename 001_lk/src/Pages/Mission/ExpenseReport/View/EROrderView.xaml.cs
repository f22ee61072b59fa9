/*
 * A card for one MissOrder, shown as a two-page carousel in the expense-report list: page 0 shows
 * the order number, status, date and the employee name, and page 1 holds the Approve
 * ("Согласовать"), Reject ("Отклонить") and Documents ("Документы") actions. The carousel content
 * is not built in the constructor but in OnSizeAllocated, once the view has a positive size, and
 * it is rebuilt whenever that size changes. Selection state lives in IsSelected and the
 * bgColor1/DateColor fields, and Change_Color repaints the controls of the latest build. The
 * owning ERListPage is passed on to popups and pages and is told about a successful approval.
 */
using lk.Core;
using lk.Models;
using lk.Pages.Mission.ExpenseReport.Page;
using lk.Renderers;
using PanCardView;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EROrderView : ContentView
    {
        /// <summary>
        /// Order shown by this card; read again on every rebuild and by the action handlers for
        /// UID, Number and isReport.
        /// </summary>
        private MissOrder model;
        /// <summary>
        /// Public and settable from outside; Change_Color must run afterwards for the colours to
        /// match.
        /// </summary>
        public bool IsSelected;
        /// <summary>
        /// Transparent full-card overlay used in selection mode; it is hidden until
        /// Active_select(true), and while visible it takes taps meant for the controls beneath and
        /// toggles selection.
        /// </summary>
        private Button button;
        private ERListPage ERListPage;
        public EROrderView(MissOrder model, ERListPage listPage)
        {
            InitializeComponent();

            // Kept for the approve flow and passed to the approval, rejection and info pages.
            ERListPage = listPage;

            button = new Button()
            {
                IsVisible = false,
                BackgroundColor = Color.Transparent
            };
            // The overlay only exists here; CarouselDataView re-adds this same instance to each
            // new grid.
            button.Clicked += btnselect_Clicked;

            this.model = model;
            // A null Employee becomes "" so that Employee.Split in CarouselDataView does not throw
            // outside its inner try, which would abort the whole build.
            this.model.Employee = string.IsNullOrEmpty(this.model.Employee)? "" : this.model.Employee;
        }

        /// <summary>
        /// These fields are reassigned on every rebuild, so Change_Color and the navigation
        /// handlers always act on the controls of the most recent build.
        /// </summary>
        Grid grid;
        Grid grid2;
        ContentView cv_s1;
        ContentView cv_s2;
        Button btn_next;
        ContentView cv_btn_next;
        Button btn_back;
        ContentView cv_btn_back;
        Button btn_info_kom;
        /// <summary>
        /// Builds both carousel pages from scratch and replaces carousel.ItemsSource, so a rebuild
        /// loses any previous page position and control colours except those taken from the
        /// persisted colour fields.
        /// </summary>
        void CarouselDataView(MissOrder model)
        {
            #region Carousel
            // Two equal star columns for the number/status/date block and the name block, plus a
            // fixed 30-unit column for the "next page" button.
            grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = 30},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent
            };

            Label numberLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#6397C4"),
                Text = "№" + model.Number,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };
            Label statusLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#666666"),
                Text = model.Status,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };

            // Stored in a field so Change_Color can recolour it; it starts with the current
            // DateColor, so a rebuild keeps the selected or unselected date colour.
            Date_label = new Label
            {
                FontSize = 12,
                TextColor = DateColor,
                Text = model.Date.ToString("dd'.'MM'.'yyyy"),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };

            Grid sub_grid1 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                RowSpacing = 0,
            };

            sub_grid1.Children.Add(numberLabel, 0, 0);
            sub_grid1.Children.Add(statusLabel, 0, 1);
            sub_grid1.Children.Add(Date_label, 0, 2);

            Grid sub_grid2 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                },
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            Label FIOSname = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.End
            };

            Label FIOname = new Label
            {
                FontSize = 16,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.End
            };

            Label FIOpat = new Label
            {
                FontSize = 16,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.End
            };

            // Splits on single spaces: the first word goes upper-cased into the first label, the
            // second and third into the next two, and any further words are ignored. With only two
            // words, FIOs[2] throws, the catch swallows it, and the third label stays empty; with
            // "" the first label gets "" and the rest stay empty.
            var FIOs = model.Employee.Split(' ');
            try
            {
                FIOSname.Text = FIOs[0].ToUpper();
                FIOname.Text = FIOs[1];
                FIOpat.Text = FIOs[2];
            }
            catch { }

            sub_grid2.Children.Add(FIOSname, 0, 0);
            sub_grid2.Children.Add(FIOname, 0, 1);
            sub_grid2.Children.Add(FIOpat, 0, 2);

            // Invisible button over the number and status rows (row 0 spanning 2 rows) that opens
            // the order info page.
            btn_info_kom = new Button
            {
                BackgroundColor = Color.Transparent
            };
            btn_info_kom.Clicked += btn_info_kom_Clicked;

            sub_grid1.Children.Add(btn_info_kom, 0, 0);
            Grid.SetRowSpan(btn_info_kom, 2);

            cv_s1 = new ContentView
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(15, 10, 0, 10),
                Content = sub_grid1
            };

            grid.Children.Add(cv_s1, 0, 0);

            cv_s2 = new ContentView
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 10, 15, 10),
                Content = sub_grid2,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            grid.Children.Add(cv_s2, 1, 0);

            // Three stacked dots act as the "next" handle and switch to the actions page.
            btn_next = new ExtendedButton()
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#bbb"),
                Text = "•\n•\n•",
                Padding = new Thickness(0, 15),
                VerticalOptions = LayoutOptions.Center
            };
            btn_next.Clicked += Next_Page_carousel;

            cv_btn_next = new ContentView()
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Content = btn_next
            };

            grid.Children.Add(cv_btn_next, 2, 0);

            // Added last and spanning all three columns so that, when made visible, it lies above
            // every other control of the first page.
            grid.Children.Add(button, 0, 0);
            Grid.SetColumnSpan(button, 3);

            ContentView content1 = new ContentView();

            Frame frame = new Frame()
            {
                HasShadow = false,
                CornerRadius = 15,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex("#b3b3b3"),
                Padding = new Thickness(0),
                Margin = new Thickness(8, 8, 8, 8),
            };
            content1.Content = frame;
            frame.Content = grid;
            #endregion
            #region Carousel2

            // Actions page layout: a 30-unit back-handle column spanning both rows, then the
            // number label and Documents button in row 0 and Approve and Reject in row 1.
            grid2 = new Grid
            {
                ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute)},
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
            },
                RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
            },
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(0),
            };

            // Its colour, like cv_btn_back's, comes from bgColor1 as it stands at build time;
            // Change_Color does not repaint these two.
            btn_back = new ExtendedButton()
            {
                BackgroundColor = bgColor1,
                TextColor = Color.FromHex("#bbb"),
                FontAttributes = FontAttributes.Bold,
                Text = "•\n•\n•",
                Padding = new Thickness(0, 15),
                VerticalOptions = LayoutOptions.Center
            };
            btn_back.Clicked += Back_Page_carousel;

            cv_btn_back = new ContentView()
            {
                BackgroundColor = bgColor1,
                Margin = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(1),
                Content = btn_back
            };
            grid2.Children.Add(cv_btn_back, 0, 0);
            Grid.SetRowSpan(cv_btn_back, 2);

            ExtendedButton Sogl = new ExtendedButton()
            {
                BackgroundColor = Color.FromHex("#6397C4"),
                TextColor = Color.White,
                FontSize = 15,
                Margin = 5,
                Text = "Согласовать",
                CornerRadius = 20
            };
            ExtendedButton Nesogl = new ExtendedButton()
            {
                BackgroundColor = Color.FromHex("#b3b3b3"),
                TextColor = Color.White,
                FontSize = 15,
                Margin = 5,
                Text = "Отклонить",
                CornerRadius = 20
            };
            ExtendedButton Document = new ExtendedButton()
            {
                BackgroundColor = Color.FromHex("#6397C4"),
                TextColor = Color.White,
                FontSize = 15,
                Margin = 5,
                Text = "Документы",
                CornerRadius = 20
            };
            Sogl.Clicked += btnsogl_Clicked;
            Nesogl.Clicked += btnnesogl_Clicked;
            Document.Clicked += btnDocument_Clicked;
            Label Numberlbl = new Label()
            {
                FontSize = 18,
                Margin = new Thickness() { Left = 13 },
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#666666"),
                Text = "№ " + model.Number
            };
            grid2.Children.Add(new ContentView()
            {
                BackgroundColor = bgColor2,
                Padding = new Thickness(1),
                Content = Sogl
            }, 1, 1);
            grid2.Children.Add(new ContentView()
            {
                BackgroundColor = bgColor2,
                Padding = new Thickness(1),
                Content = Nesogl
            }, 2, 1);
            grid2.Children.Add(new ContentView()
            {
                BackgroundColor = bgColor2,
                Padding = new Thickness(1),
                Content = Document
            }, 2, 0);
            ContentView cv = new ContentView()
            {
                BackgroundColor = bgColor2,
                Padding = new Thickness(1),
                Content = Numberlbl
            };
            grid2.Children.Add(cv, 1, 0);

            ContentView content2 = new ContentView
            {
                Content = grid2,
                Padding = new Thickness(8, 8, 8, 8),
            };

            // Index 0 is the summary page and index 1 the actions page; Next_Page_carousel,
            // Back_Page_carousel and Active_select rely on this order.
            ObservableCollection<Xamarin.Forms.View> contents = new ObservableCollection<Xamarin.Forms.View>
            {
                content1,
                content2
            };
            carousel.ItemsSource = contents;
            #endregion
        }
        private void Next_Page_carousel(object sender, EventArgs e)
        {
            carousel.SelectedIndex = 1;
        }
        private void Back_Page_carousel(object sender, EventArgs e)
        {
            carousel.SelectedIndex = 0;
        }
        /// <summary>
        /// Last size the content was built for; starting at 0 means the first positive allocation
        /// always triggers a build.
        /// </summary>
        double width = 0;
        double height = 0;
        /// <summary>
        /// Rebuilds only when the size differs from the last one and both dimensions are positive,
        /// so repeated layout passes with the same size (e.g. 360×120 twice) build once. Any
        /// exception during the build or recolouring is swallowed, leaving the card with whatever
        /// content it had.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                if (width > 0 && height > 0)
                {
                    try
                    {
                        CarouselDataView(model);
                        // A fresh build starts the first page's containers transparent, so the
                        // selection highlight has to be reapplied.
                        if (IsSelected) Change_Color();
                    }
                    catch { }
                }
            }
        }
        Color bgColor1 = Color.White;
        Color bgColor2 = Color.White;
        /// <summary>
        /// Assumes CarouselDataView has already run: before the first build cv_s1, cv_s2, btn_next,
        /// cv_btn_next and Date_label are null and this throws. Selected means a grey-blue
        /// background with white date text; unselected means white with grey date text.
        /// </summary>
        private void Change_Color()
        {
            bgColor1 = (IsSelected ? Color.FromHex("#CFD8DC") : Color.White);
            cv_s2.BackgroundColor = cv_s1.BackgroundColor = btn_next.BackgroundColor = cv_btn_next.BackgroundColor = bgColor1;
            DateColor = (IsSelected ? Color.White : Color.FromHex("#bbb"));
            Date_label.TextColor = DateColor;
        }
        #region Text color (Date)
        Color DateColor = Color.FromHex("#bbb");
        Label Date_label;
        #endregion
        /// <summary>
        /// Bound to the overlay button; each tap flips the selection and repaints, between
        /// Helper.Blocking calls with false and then true on the sender.
        /// </summary>
        private void btnselect_Clicked(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            IsSelected = !IsSelected;
            Change_Color();
            Helper.Blocking(sender, true);
        }
        /// <summary>
        /// Lets the list set the selection directly instead of toggling it; subject to the same
        /// build-order precondition as Change_Color.
        /// </summary>
        public void Act(bool selected = true)
        {
            IsSelected = selected;
            Change_Color();
        }
        /// <summary>
        /// Entering selection mode shows the overlay, disables swiping and returns to page 0, where
        /// the overlay lives; leaving it hides the overlay and re-enables swiping but keeps the
        /// current page.
        /// </summary>
        public void Active_select(bool active)
        {
            button.IsVisible = active;
            carousel.IsPanInteractionEnabled = !active;
            if (active == true)
            { carousel.SelectedIndex = 0; }
        }

        /// <summary>
        /// For a report order the approval goes through ReportERPopView; otherwise the user
        /// confirms in an alert ("Подтвердить действие" / "Вы хотите согласовать данную заявку?")
        /// and the card sends the approval itself. Cancelling the alert does nothing.
        /// </summary>
        private async void btnsogl_Clicked(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            if (model.isReport)
            {
                // Pushes the popup only when no popup is open, so quick repeated taps do not stack
                // several copies.
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new ReportERPopView(this.Width, ERListPage, model.UID), true);
                }
            }
            else
            {
                if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите согласовать данную заявку?", "Да", "Отмена"))
                {
                    var sent = await Send();

                    // A failed send is logged under the error analytics event and reported with a
                    // "try later" alert; ERListPage is not notified in that case.
                    if (!sent)
                    {
                        lk.Core.Helper.AnalyticsAdd("Согласование авансового отчета(ОШИБКА)", new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "Datetime", DateTime.Now.ToString() }
                        });
                        await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "ok");
                    }

                    else
                    {
                        Core.Helper.AnalyticsAdd("Согласование авансового отчета", new System.Collections.Generic.Dictionary<string, string>()
                        {
                            { "Datetime", DateTime.Now.ToString() }
                        });
                        // Only reached after the server returned true.
                        ERListPage.Success();
                    }
                }
            }

            Helper.Blocking(sender, true);
        }

        /// <summary>
        /// Returns whatever HttpHelper.ERAns reports for this UID with true and an empty string;
        /// any exception is turned into false, so callers only see true or false.
        /// </summary>
        public async Task<bool> Send() 
        {
            try
            {
                return await HttpHelper.ERAns(model.UID, true, "");
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Rejection always goes through ComERPopView, guarded like the approval popup so at most
        /// one is opened from an empty popup stack.
        /// </summary>
        private async void btnnesogl_Clicked(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new ComERPopView(this.Width, ERListPage, model.UID), true);
            }
            Helper.Blocking(sender, true);
        }

        /// <summary>
        /// Opens the info page for this order, passing the list page along; the sender is blocked
        /// until the push completes.
        /// </summary>
        private async void btn_info_kom_Clicked(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            await Navigation.PushAsync(new ERinfoPage(ERListPage, model));
            Helper.Blocking(sender, true);
        }
        /// <summary>
        /// Opens the documents page for this order by UID and number, bracketed by the same
        /// Helper.Blocking calls.
        /// </summary>
        private async void btnDocument_Clicked(object sender, EventArgs e)
        {
            Helper.Blocking(sender, false);
            await Navigation.PushAsync(new DocumetPage(model.UID, model.Number));
            Helper.Blocking(sender, true);
        }
    }
}
