/*
 * Code-behind for a settings page whose view model is built from a page type passed to the
 * constructor. Handlers for child-count changes dim or hide the active and inactive card areas.
 * Drag-and-drop handlers shrink and restore the target grid. A picker swaps this page for a new
 * instance built for another page type. Two fields carry state between events: drag_grid, set when
 * a drag starts, and picker_input_count, which gates the picker.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardsSettingsPage : ContentPage
    {
        /// <summary>
        /// Set in DragGestureRecognizer_DragStarting and compared in DragOver, so the grid being
        /// dragged never shrinks when it passes over itself.
        /// </summary>
        Grid drag_grid { get; set; }
        /// <summary>
        /// The first SelectedIndexChanged event only increments this counter; navigation happens
        /// from the second event on.
        /// </summary>
        int picker_input_count = 0;

        public CardsSettingsPage(Type type)
        {
            InitializeComponent();

            // The Picker handler passes typeof(NewMainPage) or typeof(PersonalPage) here.
            BindingContext = new CardsSettingsViewModel(type);
        }

        private void NonActiveCards_ChildCountChanged(object sender, ElementEventArgs e)
        {
            try
            {
                // Acts only when exactly one child remains: a lone Label hides the title and
                // collapses the first row to height 0, any other child shows the title with a
                // 20-unit row.
                if (NonActiveCards.Children.Count == 1)
                {
                    if (NonActiveCards.Children.First().GetType().Equals(typeof(Label)))
                    {
                        NonActiveTitle.IsVisible = false;
                        NonActiveCardsGrid.RowDefinitions.First().Height = 0;
                    }
                    else
                    {
                        NonActiveTitle.IsVisible = true;
                        NonActiveCardsGrid.RowDefinitions.First().Height = 20;
                    }
                }
            }
            catch
            {

            }
        }

        private void ActiveCards_ChildCountChanged(object sender, ElementEventArgs e)
        {
            try
            {
                // With zero or one child the first is dimmed to 0.3; an empty panel makes First()
                // throw, and the catch absorbs it.
                if (ActiveCards.Children.Count < 2)
                {
                    ActiveCards.Children.First().Opacity = 0.3;
                }
                else
                {
                    ActiveCards.Children.First().Opacity = 1;
                    ActiveCards.Children[1].Opacity = 1;
                }
            }
            catch
            {

            }
        }

        private void DropGestureRecognizer_DragOver(object sender, DragEventArgs e)
        {
            try
            {
                // The recognizer's sender is a child of the card grid, so its Parent is the grid
                // that gets animated.
                var grid = (sender as Element)?.Parent as Grid;

                if (grid != drag_grid)
                {
                    // Shrinks the hovered grid to 90% over 100 ms as a drop cue.
                    grid.ScaleTo(0.9, 100);
                }
            }
            catch
            {

            }
        }

        private void DropGestureRecognizer_DragLeave(object sender, DragEventArgs e)
        {
            try
            {
                var grid = (sender as Element)?.Parent as Grid;
                // Restores full size over 100 ms.
                grid.ScaleTo(1, 100);
            }
            catch
            {

            }
        }

        private void DropGestureRecognizer_Drop(object sender, DropEventArgs e)
        {
            try
            {
                var grid = (sender as Element)?.Parent as Grid;
                grid.ScaleTo(1, 100);
            }
            catch
            {

            }
        }

        private void DragGestureRecognizer_DragStarting(object sender, DragStartingEventArgs e)
        {
            try
            {
                var grid = (sender as Element)?.Parent as Grid;
                drag_grid = grid;
            }
            catch
            {

            }
        }

        async void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (picker_input_count > 0)
                {
                    var picker = sender as Picker;

                    switch (picker.SelectedItem as string)
                    {
                        case "Главный экран":
                            // Pushes the replacement, then removes the page now second from the
                            // top (this one), so the stack does not grow.
                            await Navigation.PushAsync(new CardsSettingsPage(typeof(NewMainPage)) { Title = this.Title }, true);
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                            break;
                        case "Персонал":
                            // Same swap as above but without animation.
                            await Navigation.PushAsync(new CardsSettingsPage(typeof(PersonalPage)) { Title = this.Title }, false);
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                            break;
                    }
                }
                else
                {
                    picker_input_count++;
                }
            }
            catch
            {

            }
        }
    }
}
