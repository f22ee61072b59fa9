/*
 * Builds a two-face swipeable card for one MissOrder and handles its selection and approval
 * actions. The front face shows the number, route type, status, date and the employee name split
 * over up to three lines; the back face repeats the number and holds an approve (or edit) button
 * and a reject button. Both faces are rebuilt in CarouselDataView each time OnSizeAllocated sees a
 * new positive size, and they replace the carousel's items. Active_select switches the card into
 * selection mode, where a transparent overlay button toggles IsSelected and Change_Color recolours
 * the card. Approval goes through a confirmation dialog, then Send, which calls HttpHelper.KomAns
 * with the order's UID and logs an analytics event.
 */
using lk.Core;
using lk.Models;
using lk.Pages;
using lk.Pages.Mission;
using lk.Renderers;
using PanCardView;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MissOrderView : ContentView
	{
		/// <summary>
		/// Order shown by this card; the constructor rewrites its Employee value, so the change is
		/// visible to anyone else holding the same object.
		/// </summary>
		private MissOrder model;
		public bool IsSelected = false;
		/// <summary>
		/// Overlay used for selection mode. It is created once, so each rebuild adds this same
		/// instance to the new front grid; it stays hidden until Active_select(true).
		/// </summary>
		Button button = new Button { IsVisible = false, BackgroundColor = Color.Transparent };
		MissListPage missListPage;
		public MissOrderView(MissOrder model, MissListPage listPage)
		{
			InitializeComponent();
			missListPage = listPage;
			button.Clicked += btnselect_Clicked;
			this.model = model;
			// A null Employee becomes "" so that Split in CarouselDataView cannot fail on null; ""
			// splits into one empty part, so all three employee labels end up blank.
			this.model.Employee = string.IsNullOrEmpty(this.model.Employee) ? "" : this.model.Employee;
		}
		/// <summary>
		/// bgColor1 and DateColor are read when the controls are built, so values set by
		/// Change_Color are carried into any later rebuild.
		/// </summary>
		Color bgColor1 = Color.Transparent, bgColor2 = Color.Transparent, DateColor = Color.FromHex("#bbb");
		Grid grid, grid2;
		ContentView cv_s1, cv_s2;
		Button btn_next, btn_back;
		ContentView cv_btn_next, cv_btn_back;
		Button btn_info_kom;
		Label Date_label;
		/// <summary>
		/// Overwrites the grid, button and content-view fields on every call and sets a fresh
		/// two-item ItemsSource; the front face is index 0 and the back face is index 1, which the
		/// next and back handlers depend on.
		/// </summary>
		private void CarouselDataView(MissOrder model)
		{
			Color light = Color.FromHex("#EEEEEE");
			ContentView cv_next;
			ContentView cv_back;
			{
				// Two equal star columns hold the info and employee blocks, and the fixed 30-unit
				// third column holds the dot button that flips to the back face.
				grid = new Grid
				{
					ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition {Width = 30},
				},
					RowDefinitions =
					{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				},
					RowSpacing = 0,
					ColumnSpacing = 0,
					Padding = 0,
					Margin = 0,
					BackgroundColor = Color.Transparent,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				{
					Label numberLabel = new Label
					{
						FontSize = 18,
						TextColor = Color.FromHex("#6397C4"),
						Text = "№ " + model.Number,
						Padding = new Thickness(0),
						Margin = new Thickness(0)
					};
					Label routeLabel = new Label
					{
						FontSize = 14,
						TextColor = Color.FromHex("#6397C4"),
						Text = model.RouteType,
						Padding = new Thickness(0),
						Margin = new Thickness(0)
					};
					Label statusLabel = new Label
					{
						FontSize = 18,
						TextColor = Color.FromHex("#666666"),
						Text = model.Status,
						Padding = new Thickness(0),
						Margin = new Thickness(0)
					};
					Date_label = new Label { FontSize = 14, TextColor = DateColor };
					Date_label.Text = model.Date.ToString("dd'.'MM'.'yyyy");
					Date_label.Padding = new Thickness(0);
					Date_label.Margin = new Thickness(0);
					// Rows are number (0), route type (1), status (2, star) and date (3); row 1 is
					// Auto, so it collapses when no route label is added.
					Grid infoGrid = new Grid
					{
						ColumnDefinitions =
						{
							new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						},
						RowDefinitions =
						{
							new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
							new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
							new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
							new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
						},
						Padding = new Thickness(0, 0, 0, 0),
						Margin = new Thickness(0, 0, 0, 0),
						RowSpacing = 0,
						VerticalOptions = LayoutOptions.CenterAndExpand
					};
					infoGrid.Children.Add(numberLabel, 0, 0);
					infoGrid.Children.Add(statusLabel, 0, 2);
					infoGrid.Children.Add(Date_label, 0, 3);
					if (!string.IsNullOrEmpty(model.RouteType) && model.RouteType.Length > 0)
					{
						infoGrid.Children.Add(routeLabel, 0, 1);
					}
					Grid employeeGrid = new Grid
					{
						ColumnDefinitions =
						{
							new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						},
						RowDefinitions =
						{
							new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
							new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
							new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
						},
						RowSpacing = 0,
						VerticalOptions = LayoutOptions.CenterAndExpand
					};
					Label employeeLabel1 = new Label
					{
						FontSize = 18,
						HorizontalTextAlignment = TextAlignment.End,
						TextColor = Color.FromHex("#616161"),
					};
					Label employeeLabel2 = new Label
					{
						FontSize = 16,
						HorizontalTextAlignment = TextAlignment.End,
						TextColor = Color.FromHex("#616161"),
					};
					Label employeeLabel3 = new Label
					{
						FontSize = 16,
						HorizontalTextAlignment = TextAlignment.End,
						TextColor = Color.FromHex("#616161"),
					};
					// Splitting on single spaces maps "a b c" to "A", "b" and "c"; parts after the
					// third are dropped, and repeated spaces produce empty parts that shift the
					// later words down a label.
					string[] employeeParts = model.Employee.Split(' ');
					try
					{
						employeeLabel1.Text = employeeParts[0].ToUpper();
						employeeLabel2.Text = employeeParts.Count() > 1 ? employeeParts[1] : "";
						employeeLabel3.Text = employeeParts.Count() > 2 ? employeeParts[2] : "";
					}
					catch { }
					employeeGrid.Children.Add(employeeLabel1, 0, 0);
					employeeGrid.Children.Add(employeeLabel2, 0, 1);
					employeeGrid.Children.Add(employeeLabel3, 0, 2);
					btn_info_kom = new Button { BackgroundColor = Color.Transparent };
					btn_info_kom.Clicked += btn_info_kom_Clicked;
					// A transparent button over rows 0–1 of the info block, covering the number
					// and route type, so taps there reach btn_info_kom_Clicked.
					infoGrid.Children.Add(btn_info_kom, 0, 0);
					Grid.SetRowSpan(btn_info_kom, 2);
					cv_s1 = new ContentView { Padding = new Thickness(15, 10, 0, 10), Content = infoGrid };
					grid.Children.Add(cv_s1, 0, 0);
					cv_s2 = new ContentView
					{
						Padding = new Thickness(0, 10, 15, 10),
						Content = employeeGrid
					};
					grid.Children.Add(cv_s2, 1, 0);
					btn_next = new ExtendedButton
					{
						BackgroundColor = bgColor1,
						CornerRadius = 15,
						BorderWidth = 0,
						BorderColor = Color.FromHex("#6397C4"),
						TextColor = Color.FromHex("#bbb"),
						FontAttributes = FontAttributes.Bold,
						Text = "•\n•\n•",
						Padding = new Thickness(0),
						Margin = new Thickness(0),
						VerticalOptions = LayoutOptions.FillAndExpand
					};
					btn_next.Clicked += Next_Page_carousel;
					grid.Children.Add(btn_next, 2, 0);
				}
				// Added last and spanning all three columns, so when visible it sits above every
				// other control on the front face and receives the taps.
				grid.Children.Add(button, 0, 0);
				Grid.SetColumnSpan(button, 3);
				cv_next = new ContentView
				{
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					Content = new Frame
					{
						HasShadow = false,
						CornerRadius = 15,
						BorderColor = Color.FromHex("#b3b3b3"),
						Padding = new Thickness(0, 0, 0, 0),
						Margin = new Thickness(8, 8, 8, 8),
						Content = grid
					}
				};

				// A fixed 30-unit column for the back button, then two equal columns; the top row
				// holds the number label and the bottom row holds the action buttons.
				grid2 = new Grid
				{
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = 30 },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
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

				btn_back = new ExtendedButton
				{
					BackgroundColor = bgColor1,
					TextColor = Color.FromHex("#bbb"),
					FontAttributes = FontAttributes.Bold,
					Text = "•\n•\n•",
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				btn_back.Clicked += Back_Page_carousel;
				cv_btn_back = new ContentView
				{
					BackgroundColor = bgColor1,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0),
					Content = btn_back,
				};
				grid2.Children.Add(cv_btn_back, 0, 0);
				Grid.SetRowSpan(cv_btn_back, 2);

				ExtendedButton btnsogl = new ExtendedButton
				{
					BackgroundColor = Color.FromHex("#6397C4"),
					TextColor = Color.White,
					FontSize = 15,
					Text = "Согласовать",
					CornerRadius = 20,
					Margin = 5,
				};
				ExtendedButton btnnesogl = new ExtendedButton
				{
					BackgroundColor = Color.FromHex("#b3b3b3"),
					TextColor = Color.White,
					FontSize = 15,
					Text = "Отклонить",
					CornerRadius = 20,
					Margin = 5,
				};
				// With no ImprovementStage the first button approves the order; otherwise it is
				// relabelled and opens the order for editing instead.
				if (string.IsNullOrWhiteSpace(model.ImprovementStage))
				{
					btnsogl.Clicked += btnsogl_Clicked;
				}
				else
				{
					btnsogl.Text = "Редактировать";
					btnsogl.FontSize = 17;
					btnsogl.Clicked += btnUpd_Clicked;
				}
				btnnesogl.Clicked += btnnesogl_Clicked;
				Label lb = new Label
				{
					FontSize = 18,
					Margin = new Thickness
					{
						Left = 13,
					},
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromHex("#666666"),
					Text = "№ " + model.Number,
				};
				// The back-face label appends the route type in parentheses, e.g. "№ 12 (X)", only
				// when one is present.
				if (!string.IsNullOrEmpty(model.RouteType) && model.RouteType.Length > 0)
				{
					lb.Text += " (" + model.RouteType + ")";
				}
				grid2.Children.Add(new ContentView { BackgroundColor = bgColor2, Padding = 0, Content = btnsogl }, 1, 1);
				grid2.Children.Add(new ContentView { BackgroundColor = bgColor2, Padding = 0, Content = btnnesogl }, 2, 1);
				ContentView cv = new ContentView { BackgroundColor = bgColor2, Padding = 0, Content = lb };
				grid2.Children.Add(cv, 1, 0);
				Grid.SetColumnSpan(cv, 2);
				cv_back = new ContentView
				{
					Padding = new Thickness(8, 8, 8, 8),
					Content = grid2,
				};
			}


			// Order matters: Next_Page_carousel selects index 1 and Back_Page_carousel selects
			// index 0.
			ObservableCollection<Xamarin.Forms.View> faces = new ObservableCollection<Xamarin.Forms.View>
		{
			cv_next,
			cv_back
		};

			carousel.ItemsSource = faces;
		}

		private void Next_Page_carousel(object sender, EventArgs e)
		{
			carousel.SelectedIndex = 1;
		}
		private void Back_Page_carousel(object sender, EventArgs e)
		{
			carousel.SelectedIndex = 0;
		}
		private double width;
		private double height;
		/// <summary>
		/// Rebuilds only when the size differs from the cached width and height and both are
		/// positive, so repeated layout passes with the same size reuse the existing faces. Build
		/// exceptions are swallowed, which leaves the carousel as it was.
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
					}
					catch { }
				}
			}
		}
		/// <summary>
		/// Sets the dot button's colour directly; the date colour is only stored here and is
		/// applied when the date label is next created.
		/// </summary>
		private void Change_Color()
		{
			bgColor1 = IsSelected ? Color.FromHex("#6397C4") : Color.Transparent;
			btn_next.BackgroundColor = bgColor1;
			DateColor = IsSelected ? Color.White : Color.FromHex("#bbb");
		}
		/// <summary>
		/// The sender is disabled while the state flips, so a second tap cannot toggle it again
		/// before the colours update.
		/// </summary>
		private void btnselect_Clicked(object sender, EventArgs e)
		{
			Helper.Blocking(sender, false);
			IsSelected = !IsSelected;
			Change_Color();
			Helper.Blocking(sender, true);
		}
		/// <summary>
		/// Sets the selection state to a given value rather than toggling it, so the card can be
		/// selected or cleared from outside.
		/// </summary>
		public void Act(bool selected = true)
		{
			IsSelected = selected;
			Change_Color();
		}
		/// <summary>
		/// In selection mode the overlay takes taps and swiping is turned off. The carousel returns
		/// to the front face, because the overlay only covers that face.
		/// </summary>
		public void Active_select(bool active)
		{
			button.IsVisible = active;
			carousel.IsPanInteractionEnabled = !active;
			if (active)
			{
				carousel.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// The sender stays disabled through the dialog and the request, then is re-enabled
		/// whatever the outcome; the error alert appears only when Send returns false.
		/// </summary>
		private async void btnsogl_Clicked(object sender, EventArgs e)
		{
			Helper.Blocking(sender, false);
			bool confirmed = await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите согласовать данную заявку?", "Да", "Отмена");
			if (confirmed)
			{
				if (!await Send())
				{
					await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "ok");
				}
			}
			Helper.Blocking(sender, true);
		}
		/// <summary>
		/// Opens AddMissPage for this order without animation, only after the user confirms.
		/// </summary>
		private async void btnUpd_Clicked(object sender, EventArgs e)
		{
			Helper.Blocking(sender, false);
			bool confirmed = await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите редактировать командировку?", "Да", "Отмена");
			if (confirmed)
			{
				await Navigation.PushAsync(new AddMissPage(model), false);
			}
			Helper.Blocking(sender, true);
		}
		/// <summary>
		/// The result comes from HttpHelper.KomAns called with the order's UID, true and an empty
		/// string. A success or error analytics event is logged with the current time, and any
		/// exception is turned into false, so callers only ever receive a bool.
		/// </summary>
		public async System.Threading.Tasks.Task<bool> Send()
		{
			try
			{
				bool result = await HttpHelper.KomAns(model.UID, true, "");
				if (result)
				{
					Helper.AnalyticsAdd("Согласование командировки", new Dictionary<string, string> { { "Datetime", DateTime.Now.ToString() } });
				}
				else
				{
					Helper.AnalyticsAdd("Согласование командировки(ОШИБКА)", new Dictionary<string, string> { { "Datetime", DateTime.Now.ToString() } });
				}
				return result;
			}
			catch { }
			return false;
		}
		private async void btnnesogl_Clicked(object sender, EventArgs e)
		{
			Helper.Blocking(sender, false);
			Helper.Blocking(sender, true);
		}
		private async void btn_info_kom_Clicked(object sender, EventArgs e)
		{
			Helper.Blocking(sender, false);
			Helper.Blocking(sender, true);
		}
	}
}
