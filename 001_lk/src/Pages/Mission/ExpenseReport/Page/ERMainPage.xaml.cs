/*
 * Shows a menu of cards, each naming a page type. Tapping a card's frame creates that page by
 * reflection and pushes it, while a flag ignores further taps until navigation ends.
 */
using lk.Core;
using lk.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.Page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ERMainPage : ContentPage
	{
		public List<Card> Cards { get; set; }
		/// <summary>
		/// Set for the duration of a navigation so taps arriving during the await are dropped.
		/// </summary>
		bool isBlocked;
		public ERMainPage()
		{
			InitializeComponent();
			if (Glob.isTestKom)
				// Метка проекта: Выводим куда зашли
				Title = Title + " ТЕСТ";
			//Пункты меню (урезанные функции)
			Cards = new List<Card>
			{ 
				 new Card {Icon = "newcomn.png", Text = "Активные авансовые отчеты", Title = "Ваши заявки", OpnPage = typeof(EROrdPage)},
				 new Card {Icon = "newcomn.png", Text = "Согласование авансового отчета подотчетным сотрудником и руководителями", Title = "Согласование заявок", OpnPage = typeof(ERListPage)},
			};
			BindingContext = this;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		async void menuList_SelectionChanged(object sender, EventArgs e)
		{
			if (!isBlocked)
			{
				isBlocked = true;
				try
				{
					// Expects a Frame whose first gesture recognizer is a tap recognizer carrying
					// the Card; anything else throws and is swallowed below.
					TapGestureRecognizer tap = ((sender as Frame).GestureRecognizers[0]) as TapGestureRecognizer;
					Card card = tap.CommandParameter as Card;
					if (card != null)
					{
						// OpnPage needs a public parameterless constructor and must derive from
						// Page.
						Xamarin.Forms.Page page = (Xamarin.Forms.Page)Activator.CreateInstance(card.OpnPage);
						await Navigation.PushAsync(page);
					}
				}
				catch
				{
				}
				// Reached after success or a swallowed exception, so the menu is unlocked again.
				isBlocked = false;
			}
		}
	}
}
