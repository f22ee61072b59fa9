/*
 * Shows one order as a two-slide horizontal carousel. The first slide holds the number, route
 * type, status, date and up to three address words. The second slide holds the extend, cancel and
 * documents buttons. The constructor only stores the order and the hosting page. The views are
 * built in CarouselDataView, which OnSizeAllocated calls each time the control gets a new positive
 * size, so every rebuild creates fresh views and handlers. The dot buttons on each slide switch
 * the carousel between index 0 and 1. The action handlers check the status, ask for confirmation,
 * then call the server or push a page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using lk.Core;
using lk.Models;
using lk.Pages.Mission;
using lk.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MOrderView : ContentView
    {
        /// <summary>
        /// Every slide background and button wrapper takes its colour from these two fields, so
        /// changing one recolours that whole group on the next rebuild.
        /// </summary>
        Color bgColor1 = Color.White;
        Color bgColor2 = Color.White;
        Color DateColor = Color.FromHex("#bbb");
        /// <summary>
        /// The order shown by this control; its fields are read again on every rebuild and by the
        /// button handlers.
        /// </summary>
        MissOrder model;
        ActOrdPage actOrdPage;
        /// <summary>
        /// These view fields are reassigned on every CarouselDataView call, so they always point at
        /// the views of the latest rebuild.
        /// </summary>
        Grid grid, grid2;
        ContentView cv_s1, cv_s2;
        Button btn_next;
        Button btn_back;
        ContentView cv_btn_next, cv_btn_back;
        Button btn_info_kom;
        Label Date_label;
        public MOrderView(MissOrder model, ActOrdPage actOrd)
        {
            InitializeComponent();
            actOrdPage = actOrd;
            this.model = model;
            // A null address is replaced with an empty string so that the Split in
            // CarouselDataView always has a string to work on; an empty address then yields one
            // empty word and all three address labels stay blank.
            this.model.Reconciliation_Address = string.IsNullOrEmpty(this.model.Reconciliation_Address) ? "" : this.model.Reconciliation_Address;
        }

        /// <summary>
        /// Builds both slides from scratch and hands them to the carousel. It must run after
        /// InitializeComponent, because it fills the carousel control.
        /// </summary>
        void CarouselDataView(MissOrder model)
        {
            // Outer layout of slide one: two equal star columns hold the left and right content
            // views, and a fixed 30-unit third column holds the dot button that moves to slide
            // two.
            grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = 30}
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };


            Label lb_num = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#00487c"),
                Text = "№ " + model.Number,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            Label lb_status = new Label
            {
                FontSize = 14,
                TextColor = Color.FromHex("#00487c"),
                Text = model.RouteType,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            Label lb_prom_status = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#666666"),
                Text = model.Status,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            // Quoting the dots makes them literal periods, whatever date separator the current
            // culture uses, so the date always reads as day, month and four-digit year joined by
            // dots.
            Date_label = new Label
            {
                FontSize = 12,
                TextColor = DateColor,
                Text = model.Date.ToString("dd'.'MM'.'yyyy"),
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            // The rows are number (Auto), route type (Star, takes the spare height), status (Auto)
            // and date (Auto).
            Grid carousel1 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)}
                },
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0
            };
            carousel1.Children.Add(lb_num, 0, 0);
            carousel1.Children.Add(lb_prom_status, 0, 2);
            carousel1.Children.Add(Date_label, 0, 3);
            // The route-type label is added only when the route type is non-empty; otherwise row 1
            // stays empty and the status and date sit at the bottom.
            if (!string.IsNullOrEmpty(model.RouteType) && model.RouteType.Length > 0)
            {
                carousel1.Children.Add(lb_status, 0, 1);
            }



            Grid carousel2 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)}
                },
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Label l_adress1 = new Label
            {
                FontSize = 18,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.End
            };
            Label l_adress2 = new Label
            {
                FontSize = 16,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.End,
            };
            Label l_adress3 = new Label
            {
                FontSize = 16,
                TextColor = Color.FromHex("#616161"),
                HorizontalTextAlignment = TextAlignment.End
            };
            // The address is split on single spaces and only the first three pieces are shown; for
            // "north gate 5" the labels read "NORTH", "gate" and "5". A fourth word and beyond is
            // dropped. Two spaces in a row give an empty piece, so that label is blank.
            string[] adress = model.Reconciliation_Address.Split(' ');
            // Split always returns at least one element, so index 0 exists, and the Count checks
            // guard indexes 1 and 2; any exception here is swallowed and leaves the labels as far
            // as they were filled.
            try
            {
                l_adress1.Text = adress[0].ToUpper();
                l_adress2.Text = adress.Count() > 1 ? adress[1] : "";
                l_adress3.Text = adress.Count() > 2 ? adress[2] : "";
            }
            catch { }
            carousel2.Children.Add(l_adress1, 0, 0);
            carousel2.Children.Add(l_adress2, 0, 1);
            carousel2.Children.Add(l_adress3, 0, 2);

            // A transparent button laid over rows 0 and 1 of slide one, covering the number and
            // route type, so taps there reach btn_info_kom_Clicked.
            btn_info_kom = new Button() { BackgroundColor = Color.Transparent };
            btn_info_kom.Clicked += btn_info_kom_Clicked;
            carousel1.Children.Add(btn_info_kom, 0, 0);
            Grid.SetRowSpan(btn_info_kom, 2);

            //карочсель 1
            cv_s1 = new ContentView
            {
                Content = carousel1,
                BackgroundColor = bgColor1,
                Padding = new Thickness(15, 10, 0, 10)
            };
            grid.Children.Add(cv_s1, 0, 0);
            //карочсель 2
            cv_s2 = new ContentView
            {
                Content = carousel2,
                BackgroundColor = bgColor1,
                Padding = new Thickness(0, 10, 15, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            grid.Children.Add(cv_s2, 1, 0);



            //кнопка NEXT
            btn_next = new ExtendedButton()
            {
                BackgroundColor = bgColor1,
                TextColor = Color.FromHex("#bbb"),
                FontAttributes = FontAttributes.Bold,
                Text = "•\n•\n•",
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 15),
            };
            btn_next.Clicked += Next_Page_carousel;
            cv_btn_next = new ContentView
            {
                Content = btn_next,
                BackgroundColor = bgColor1,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0)
            };
            grid.Children.Add(cv_btn_next, 2, 0);

            //Обертка для двух карочсель
            ContentView grid_wrap = new ContentView();
            // The frame draws the rounded grey border around slide one, and its zero padding lets
            // the inner grid reach the border.
            Frame frame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex("#b3b3b3"),
                CornerRadius = 15,
                Padding = new Thickness(0),
                Margin = new Thickness(8, 8, 8, 8)
            };
            grid_wrap.Content = frame;
            frame.Content = grid;



            // Layout of slide two: a fixed 30-unit first column holds the back button across both
            // rows. In row 0 are the number label and the documents button; in row 1 are the
            // extend and cancel buttons.
            grid2 = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 30},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                Margin = new Thickness(0)
            };

            //кнопка BACK
            btn_back = new ExtendedButton()
            {
                BackgroundColor = bgColor1,
                TextColor = Color.FromHex("#bbb"),
                FontAttributes = FontAttributes.Bold,
                Text = "•\n•\n•",
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 15),
            };
            btn_back.Clicked += Back_Page_carousel;
            cv_btn_back = new ContentView
            {
                Content = btn_back,
                BackgroundColor = bgColor1,
                Margin = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(1)
            };
            grid2.Children.Add(cv_btn_back, 0, 0);
            Grid.SetRowSpan(cv_btn_back, 2);
            //прод кнопка продления командировки
            ExtendedButton btnProdl = new ExtendedButton
            {
                BackgroundColor = Color.FromHex("#6397C4"),
                TextColor = Color.White,
                FontSize = 15,
                Text = "Продлить",
                Margin = 5,
                CornerRadius = 20,
            };

            //прод отмена командировки
            ExtendedButton btnOtmena = new ExtendedButton
            {
                BackgroundColor = Color.FromHex("#b3b3b3"),
                TextColor = Color.White,
                FontSize = 15,
                Text = "Отменить",
                Margin = 5,
                CornerRadius = 20,
            };
            ExtendedButton btn_document = new ExtendedButton
            {
                BackgroundColor = Color.FromHex("#6397C4"),
                TextColor = Color.White,
                FontSize = 15,
                Text = "Документы",
                Margin = 5,
                CornerRadius = 20
            };
            btnProdl.Clicked += btnProdl_Clicked;
            btnOtmena.Clicked += btnOtmena_Clicked;
            btn_document.Clicked += btnDocument_Clicked;

            // The number label on slide two carries the route type in parentheses when there is
            // one, because this slide has no separate route-type row.
            Label lb_num1 = new Label
            {
                FontSize = 18,
                Margin = new Thickness
                {
                    Left = 13
                },
                TextColor = Color.FromHex("#666666"),
                Text = "№ " + model.Number,
                VerticalTextAlignment = TextAlignment.Center
            };
            if (!string.IsNullOrEmpty(model.RouteType) && model.RouteType.Length > 0)
            {
                lb_num1.Text += " (" + model.RouteType + ")";
            }

            grid2.Children.Add(new ContentView
            {
                Content = btnProdl,
                BackgroundColor = bgColor2,
                Padding = new Thickness(1)
            }, 1, 1);
            grid2.Children.Add(new ContentView
            {
                Content = btnOtmena,
                BackgroundColor = bgColor2,
                Padding = new Thickness(1)
            }, 2, 1);
            grid2.Children.Add(new ContentView
            {
                Content = btn_document,
                BackgroundColor = bgColor2,
                Padding = new Thickness(1)
            }, 2, 0);
            ContentView content_lb1 = new ContentView
            {
                Content = lb_num1,
                BackgroundColor = bgColor2,
                Padding = new Thickness(1)
            };
            grid2.Children.Add(content_lb1, 1, 0);

            ContentView grid_wrap2 = new ContentView
            {
                Content = grid2,
                Padding = new Thickness(8, 8, 8, 8)
            };

            //------------------КАРОЧСЕЛЬ---------------
            ObservableCollection<Xamarin.Forms.View> MyItemsSource = new ObservableCollection<Xamarin.Forms.View>
            {
                grid_wrap,
                grid_wrap2
            };

            // The carousel's item source is set on the main thread. If that throws, the error
            // message is sent to analytics with the page and method names, and the user sees an
            // alert instead of the app failing.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    carousel.ItemsSource = MyItemsSource;
                }
                catch (Exception ex)
                {
                    Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string>()
                    {
                        ["DATETIME-USER"] = DateTime.Now.ToString(),
                        ["Page"] = "MOrderView",
                        ["Method"] = "CarouselDataView",
                        ["Exception"] = ex.Message
                    });
                    Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                }
            });
        }

        /// <summary>
        /// Both dot buttons set the index directly, so the carousel only ever moves between slide 0
        /// and slide 1 from these buttons.
        /// </summary>
        private void Next_Page_carousel(object sender, EventArgs e)
        {
            carousel.SelectedIndex = 1;
        }

        private void Back_Page_carousel(object sender, EventArgs e)
        {
            carousel.SelectedIndex = 0;
        }

        /// <summary>
        /// Last allocated size. Both start at 0, so the first rebuild happens on the first
        /// allocation with a positive width and height.
        /// </summary>
        double width;
        double height;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height); //must be called

            // The views are rebuilt only when the size actually changes. For example, a second
            // call with an unchanged 360 by 120 does nothing, while a change to 640 by 120 builds
            // and assigns a new pair of slides.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                // A zero or negative size is recorded but not built, and any exception from the
                // rebuild is swallowed here.
                if (width > 0 && height > 0)
                {
                    try
                    {
                        this.CarouselDataView(model);

                    }
                    catch { }
                }

            }
        }

        /// <summary>
        /// Cancels the trip through the server. Helper.Blocking is called with false before any
        /// work and with true on both exit paths.
        /// </summary>
        private async void btnOtmena_Clicked(object sender, System.EventArgs e)
        {
            Helper.Blocking(sender, false);
            // The cancel request is sent only when the status equals the literal "Закрыт" exactly;
            // any other status gets an explanatory alert and returns early.
            if (model.Status != "Закрыт")
            {
                await Application.Current.MainPage.DisplayAlert("", "Отменить командировку можно только со статусом \"Закрыт\"", "ok");
                Helper.Blocking(sender, true);
                return;
            }
            if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите отменить командировку?", "Да", "Отмена"))
            {
                // The server reply decides the alert. The literal "Успешно" shows a success
                // message, an empty string shows a generic try-later error, and any other text is
                // shown to the user as it is.
                string Otmena = await HttpHelper.KomCancellation(model.UID);
                switch (Otmena)
                {
                    case "Успешно":
                        await Application.Current.MainPage.DisplayAlert("", "Успешно", "ok");
                        break;
                    case "":
                        await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "ok");
                        break;
                    default:
                        await Application.Current.MainPage.DisplayAlert("", Otmena, "ok");
                        break;
                }
            }
            Helper.Blocking(sender, true);
        }

        /// <summary>
        /// Extends the trip. It applies the same exact-status check and confirmation as
        /// cancellation, then opens AddMissPage for this order without a push animation; declining
        /// the confirmation just unblocks the button.
        /// </summary>
        private async void btnProdl_Clicked(object sender, System.EventArgs e)
        {
            Helper.Blocking(sender, false);
            if (model.Status != "Закрыт")
            {
                await Application.Current.MainPage.DisplayAlert("", "Продлить командировку можно только со статусом \"Закрыт\"", "ok");
                Helper.Blocking(sender, true);
                return;
            }
            if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите продлить командировку?", "Да", "Отмена"))
            {
                await Navigation.PushAsync(new AddMissPage(model), false);
            }
            Helper.Blocking(sender, true);
        }

        /// <summary>
        /// The transparent info button only calls Helper.Blocking with false and then true, and
        /// does nothing else.
        /// </summary>
        private async void btn_info_kom_Clicked(object sender, System.EventArgs e)
        {
            Helper.Blocking(sender, false);
            Helper.Blocking(sender, true);
        }

        /// <summary>
        /// Opens the documents page for this order, passing its UID and number, with the default
        /// push animation; the button is blocked while the push is awaited.
        /// </summary>
        private async void btnDocument_Clicked(object sender, System.EventArgs e)
        {
            Helper.Blocking(sender, false);
            await Navigation.PushAsync(new AddDocumetPage2(model.UID, model.Number));
            Helper.Blocking(sender, true);
        }
    }
}
