/*
 * A modal page where the user enters a comment and, after a Yes/No confirmation, sends it through
 * HttpHelper.ERAns for UID with the answer flag set to false. When the send succeeds, the modal
 * closes and the page that opened it is notified through its Success method. Both the back button
 * and the cancel button ask for confirmation before leaving. The grid layout switches row
 * proportions between portrait and landscape.
 */
using lk.Core;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission.ExpenseReport.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComERPage : ContentPage
    {
        /// <summary>
        /// Opening page, kept so it can be notified after a successful send.
        /// </summary>
        Xamarin.Forms.Page missListPage;
        public string UID;

        /// <summary>
        /// Last allocated size; starting at 0 makes the first real allocation apply the layout.
        /// </summary>
        double width = 0;
        double height = 0;




        public ComERPage(Xamarin.Forms.Page listPage, string uid = null)
        {
            missListPage = listPage;
            InitializeComponent();
            UID = uid;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focuses the comment entry so typing can start right away.
            ComEntry.Focus();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // OnSizeAllocated can fire repeatedly with the same size, so layout only changes
                // when the size differs.
                if (this.width != width || this.height != height)
                {
                    this.width = width;
                    this.height = height;
                    // Orientation comes from the main page, not this page's arguments: portrait
                    // gives the row 21 stars (plus 20 of iOSHeight on iOS), landscape gives 12
                    // stars and 0.
                    if (Xamarin.Forms.Application.Current.MainPage.Width < Xamarin.Forms.Application.Current.MainPage.Height)
                    {
                        GridRow.Height = new GridLength(21, GridUnitType.Star);
                        if (Device.RuntimePlatform == "iOS")
                            iOSHeight.Height = 20;
                    }
                    else
                    {
                        GridRow.Height = new GridLength(12, GridUnitType.Star);
                        if (Device.RuntimePlatform == "iOS")
                            iOSHeight.Height = 0;
                    }
                }
            }
            catch (Exception) { }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The alert cannot be awaited in this synchronous override, so it is queued on the
                // UI thread, and returning true consumes the press; the base handler runs only
                // after confirmation.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var confirm = await DisplayAlert("Внимание", "Вы действительно хотите выйти? Все изменения будут отменены.", "Да", "Нет");
                    if (confirm)
                    {
                        base.OnBackButtonPressed();
                    }
                });
            }
            catch (Exception) { }
            return true;
        }




        private async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                var confirm = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Внимание", "Вы действительно хотите выйти? Все изменения будут отменены.", "Да", "Нет");
                if (confirm)
                {
                    // Closes the modal without sending anything.
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception) { }
        }

        private async void Com_Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                var confirm = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Подтвердить действие", "Вы хотите отменить данную заявку?", "Да", "Нет");
                if (confirm)
                {
                    if (await Send(false))
                    {
                        await Navigation.PopModalAsync();
                        // Only these two page types are notified; any other opener gets no
                        // callback.
                        if (missListPage is ERListPage list)
                            list.Success();
                        else if (missListPage is ERinfoPage info)
                            info.Success();
                    }
                    else
                    {
                        //Write error message
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", "Произошла ошибка попробуйте позднее", "OK");

                    }
                }

            }
            catch (Exception) { }

        }

        async Task<bool> Send(bool res)
        {
            try
            {
                // Any exception from the request becomes false, so the caller shows its generic
                // error alert.
                return await HttpHelper.ERAns(UID, res, ComEntry.Text);
            }
            catch
            {
                return false;
            }
        }

    }
}
