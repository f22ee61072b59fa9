/*
 * Modal page where the user types a comment and confirms cancelling a request. On confirmation,
 * Send passes UID, a false flag and the entry text to Core.HttpHelper.KomAns. On success the page
 * closes and calls Success on the caller that opened it. Both the back button and the close button
 * ask for confirmation before leaving, and the grid row proportion follows the screen orientation.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComPage : ContentPage
    {
        /// <summary>
        /// Typed as object because the caller may be a MissListPageVM or a MinfoPage;
        /// Com_Button_Clicked checks the type at runtime and does nothing for any other type.
        /// </summary>
        object missListPage;
        public ComPage(object listPage, string uid=null)
        {
            missListPage = listPage;
            InitializeComponent();
            // UID defaults to null when the caller omits it, and that null is passed on to KomAns.
            UID = uid;
        }
        public string UID;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing the entry on appearance brings up the keyboard so the comment can be typed
            // at once.
            ComEntry.Focus();
        }
        /// <summary>
        /// Last allocated size; layout is only recalculated when the size differs from this cached
        /// pair.
        /// </summary>
        double width, height;
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    // Orientation is judged from the main page's dimensions: portrait gives the
                    // row 21 stars and an iOS spacer of 20, landscape 12 stars and a spacer of 0.
                    if (Application.Current.MainPage.Width < Application.Current.MainPage.Height)
                    {

                        GridRow.Height = new GridLength(21, GridUnitType.Star);
                        if(Device.RuntimePlatform == Device.iOS)
                        {
                            iOSHeight.Height = 20;
                        }
                    }
                    else
                    {

                        GridRow.Height = new GridLength(12, GridUnitType.Star);
                        if(Device.RuntimePlatform == Device.iOS)
                        {
                            iOSHeight.Height = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning true keeps the page open; the base handler runs later, only if the
                // user answers yes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Внимание", "Вы действительно хотите выйти? Все изменения будут отменены.", "Да", "Нет"))
                        base.OnBackButtonPressed();
                });
            }
            catch (Exception ex)
            {
            }
            return true;
        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (await Application.Current.MainPage.DisplayAlert("Внимание", "Вы действительно хотите выйти? Все изменения будут отменены.", "Да", "Нет"))
                {
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception ex)
            {
            }
        }

        private async void Com_Button_Clicked(object sender, EventArgs e)
        {
            try
            {

                if (await Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите отменить данную заявку?", "Да", "Нет"))
                {
                    // The false flag is sent as the answer to KomAns.
                    if (await Send(false))
                    {
                        // The modal is popped before Success is called on the opener.
                        await Navigation.PopModalAsync();
                        if (missListPage is MissListPageVM list)
                            list.Success();
                        else if (missListPage is MinfoPage info)
                            info.Success();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }
        async Task<bool> Send(bool res)
        {
            try
            {
                // Any exception becomes false, so the caller shows the error alert.
                return await Core.HttpHelper.KomAns(UID, res, ComEntry.Text);
            }
            catch { return false; }
        }
    }
}
