/*
 * Lets the user choose which cards a page shows and in what order, using a shown list and a hidden
 * list for either NewMainPage or PersonalPage. The constructor picks the page from the type passed
 * in, loads both lists from JSON in Preferences, and builds the commands the view binds to. Tap
 * commands move one card between the lists. Drag-and-drop takes two steps: a drag-start command
 * stores the card and its source list in shared fields, and a drop command reads them to swap or
 * insert. Each successful change writes both lists back under the same page-specific keys they
 * were loaded from.
 */
using lk.Core;
using lk.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.Pages
{
	class CardsSettingsViewModel : INotifyPropertyChanged
    {
        public string PageName { get; set; } = "Изменить экран";
        public string SectionsPageName { get; set; } = "Разделы экрана";
        public ObservableCollection<MainViewModel> ActiveCards { get; set; }
        public ObservableCollection<MainViewModel> NonActiveCards { get; set; }
        public Command<MainViewModel> MoveCardToNonActiveCommand { get; set; }
        public Command<MainViewModel> MoveCardToActiveCommand { get; set; }
        public Command<MainViewModel> DragStartActiveCardCommand { get; set; }
        public Command<MainViewModel> DragStartNonActiveCardCommand { get; set; }
        public Command<MainViewModel> DropInActiveCardsCommand { get; set; }
        public Command<MainViewModel> DropInNonActiveCardsCommand { get; set; }
        public Command DropInEmptyNonActiveCardsCommand { get; set; }
        public Command Load { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Decides both which Preferences keys are loaded here and which ones SaveCardsPositions
        /// writes.
        /// </summary>
        private Type page_type { get; set; }
        /// <summary>
        /// Set by the drag-start commands and read by the drop handlers. Neither field is cleared
        /// after a drop, so a drop always uses the card from the most recent drag start.
        /// </summary>
        private MainViewModel StartCard { get; set; }
        private bool IsDragActiveCard { get; set; }
        public CardsSettingsViewModel(Type type)
        {
            try
            {
                page_type = type;
				
				// If the type matches neither page, both lists stay null. Handlers that touch them
				// then throw inside their own try blocks, so no card moves.
				if (page_type.Equals(typeof(NewMainPage)))
				{
					// LoadMainCards contains no await, so it runs to completion before the
					// commands below are built, even though its Task is not awaited. An exception
					// it throws is stored in that ignored Task rather than reaching the catch
					// below.
					LoadMainCards();
				}
				else if (page_type.Equals(typeof(PersonalPage)))
				{
					LoadPersonalCards();
				}

				MoveCardToNonActiveCommand = new Command<MainViewModel>(async (card) => await MovingCardToNonActive(card));

                MoveCardToActiveCommand = new Command<MainViewModel>(async (card) => await MovingCardToActive(card));

                // Drag start only records state; the matching drop command does the actual move.
                DragStartActiveCardCommand = new Command<MainViewModel>((card) =>
                {
                    StartCard = card;
                    IsDragActiveCard = true;
                });

                DragStartNonActiveCardCommand = new Command<MainViewModel>((card) =>
                {
                    StartCard = card;
                    IsDragActiveCard = false;
                });

                DropInActiveCardsCommand = new Command<MainViewModel>(async (card) => await DroppingInActiveCards(card));

                DropInNonActiveCardsCommand = new Command<MainViewModel>(async (card) => await DroppingInNonActiveCards(card));

                DropInEmptyNonActiveCardsCommand = new Command(async () => await DroppingInEmptyNonActiveCards());

                Helper.AnalyticsAdd("Вход на страницу настроек карточек", new Dictionary<string, string>() { { "Статус", "успешно" } });
            }
            catch (Exception ex)
            {
                // If anything above throws, every command assigned after that point stays null.
                // The failure is only reported to analytics, along with the exception message.
                Helper.AnalyticsAdd("Вход на страницу настроек карточек", new Dictionary<string, string>() { { "Статус", "ошибка: " + ex.Message } });
            }
        }
        private async Task MovingCardToNonActive(MainViewModel card)
        {
            try
            {
                // Count > 1 keeps at least one card on the shown list. A null card, or one already
                // hidden, is rejected by the validator.
                if (ActiveCards.Count > 1
                    && await MoveToNonActiveCardsValidate(card))
                {
                    NonActiveCards.Add(card);
                    ActiveCards.Remove(card);

                    await SaveCardsPositions();
                }
            }
            catch { }
        }
        private async Task MovingCardToActive(MainViewModel card)
        {
            try
            {
                if (await MoveToActiveCardsValidate(card))
                {
                    ActiveCards.Add(card);
                    NonActiveCards.Remove(card);

                    await SaveCardsPositions();
                }
            }
            catch { }
        }
        private async Task DroppingInActiveCards(MainViewModel card)
        {
            try
            {
                if (IsDragActiveCard)
                {
                    // Reordering within the shown list swaps the two cards instead of shifting the
                    // others. With [A, B, C], dragging A onto C gives [C, B, A].
                    if (ActiveCards.Count > 1 && StartCard != null && card != null)
                    {
                        int start_index = ActiveCards.IndexOf(StartCard);
                        int end_index = ActiveCards.IndexOf(card);

                        // If either card is missing from the list, return skips the save. When the
                        // guard above fails instead, execution falls through and saves the
                        // unchanged lists.
                        if (start_index != -1 && end_index != -1)
                        {
                            ActiveCards[end_index] = StartCard;
                            ActiveCards[start_index] = card;
                        }
                        else return;
                    }
                }
                else if (await MoveToActiveCardsValidate(StartCard))
                {
                    // The dragged card goes just before the target, so dropping X onto B in [A, B]
                    // gives [A, X, B]. If the target is not in the shown list, IndexOf gives -1
                    // and Insert throws. The catch then leaves both lists unchanged and skips the
                    // save.
                    ActiveCards.Insert(ActiveCards.IndexOf(card), StartCard);
                    NonActiveCards.Remove(StartCard);
                }

                await SaveCardsPositions();
            }
            catch { }
        }
        private async Task DroppingInNonActiveCards(MainViewModel card)
        {
            try
            {
                if (!IsDragActiveCard)
                {
                    // Uses the same swap as the shown list, but without a minimum count, since the
                    // hidden list may be left with any number of cards.
                    if (StartCard != null && card != null)
                    {
                        int start_index = NonActiveCards.IndexOf(StartCard);
                        int end_index = NonActiveCards.IndexOf(card);

                        if (start_index != -1 && end_index != -1)
                        {
                            NonActiveCards[end_index] = StartCard;
                            NonActiveCards[start_index] = card;
                        }
                        else return;
                    }
                }
                else
                if (ActiveCards.Count > 1)
                {
                    if (await MoveToNonActiveCardsValidate(StartCard))
                    {
                        // Inserts the card before the drop target. A target missing from the
                        // hidden list makes Insert throw, so nothing is moved or saved.
                        NonActiveCards.Insert(NonActiveCards.IndexOf(card), StartCard);
                        ActiveCards.Remove(StartCard);
                    }
                }

                await SaveCardsPositions();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// This is the drop target used while the hidden list has no cards to drop onto, so the
        /// card is simply appended; at least one card stays on the shown list.
        /// </summary>
        private async Task DroppingInEmptyNonActiveCards()
        {
            try
            {
                // StartCard comes from the last drag start; the validator rejects it if it is null
                // or already hidden.
                if (ActiveCards.Count > 1
                    && await MoveToNonActiveCardsValidate(StartCard))
                {
                    ActiveCards.Remove(StartCard);
                    NonActiveCards.Add(StartCard);

                    await SaveCardsPositions();
                }
            }
            catch { }
        }
        private async Task LoadMainCards()
        {
            PageName = "Главный экран";
            SectionsPageName = "Разделы главного экрана";

            // A missing key means nothing has been saved for this page yet, so that list starts
            // empty.
            if (Preferences.Get("ActiveMainCards", null) != null)
            {
                ActiveCards = JsonConvert.DeserializeObject<ObservableCollection<MainViewModel>>(Preferences.Get("ActiveMainCards", null));
            }
            else
            {
                ActiveCards = new ObservableCollection<MainViewModel>();
            }

            if (Preferences.Get("NonActiveMainCards", null) != null)
            {
                NonActiveCards = JsonConvert.DeserializeObject<ObservableCollection<MainViewModel>>(Preferences.Get("NonActiveMainCards", null));
            }
            else
            {
                NonActiveCards = new ObservableCollection<MainViewModel>();
            }
        }
        /// <summary>
        /// Mirrors LoadMainCards but uses the personal-page titles and keys, which
        /// SaveCardsPositions writes back for PersonalPage.
        /// </summary>
        private async Task LoadPersonalCards()
        {
            PageName = "Персонал";
            SectionsPageName = "Разделы персонала";

            if (Preferences.Get("ActivePersonalCards", null) != null)
            {
                ActiveCards = JsonConvert.DeserializeObject<ObservableCollection<MainViewModel>>(Preferences.Get("ActivePersonalCards", null));
            }
            else
            {
                ActiveCards = new ObservableCollection<MainViewModel>();
            }

            if (Preferences.Get("NonActivePersonalCards", null) != null)
            {
                NonActiveCards = JsonConvert.DeserializeObject<ObservableCollection<MainViewModel>>(Preferences.Get("NonActivePersonalCards", null));
            }
            else
            {
                NonActiveCards = new ObservableCollection<MainViewModel>();
            }
        }
        private async Task SaveCardsPositions()
        {
            try
            {
                // Only the branch matching page_type runs, and for any other type nothing is
                // written. Both lists are saved on every change, so the pair read back at load
                // reflects the same edit. Write errors are swallowed.
                if (page_type.Equals(typeof(NewMainPage)))
                {
                    Preferences.Set("ActiveMainCards", JsonConvert.SerializeObject(ActiveCards));
                    Preferences.Set("NonActiveMainCards", JsonConvert.SerializeObject(NonActiveCards));
                }

                if (page_type.Equals(typeof(PersonalPage)))
                {
                    Preferences.Set("ActivePersonalCards", JsonConvert.SerializeObject(ActiveCards));
                    Preferences.Set("NonActivePersonalCards", JsonConvert.SerializeObject(NonActiveCards));
                }
            }
            catch { }
        }
        /// <summary>
        /// Returns false for a null card or one already in the shown list. Both paths that move a
        /// card into the shown list depend on this check. Contains relies on MainViewModel's own
        /// equality.
        /// </summary>
        private async Task<bool> MoveToActiveCardsValidate(MainViewModel card)
        {
            try
            {
                if (card != null)
                {
                    if (ActiveCards.Contains(card)) return false;

                    return true;
                }
                else return false;
            }
            catch (Exception)
            { return false; }
        }
        /// <summary>
        /// The mirror check for the hidden list, used by the three paths that hide a card. It
        /// returns false for null or for a card already hidden.
        /// </summary>
        private async Task<bool> MoveToNonActiveCardsValidate(MainViewModel card)
        {
            try
            {
                if (card != null)
                {
                    if (NonActiveCards.Contains(card)) return false;
                    else return true;
                }
                else return false;
            }
            catch (Exception)
            { return false; }
        }
    }
}
