using System;
using System.IO;
using System.Linq;
using lk;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace lk.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityFeedBack : ContentPage
    {
        /// <summary>
        /// Page for sending a hotline report; picking a topic and pressing Send both call
        /// mDataAccessManager.SMS.
        /// </summary>
        public QualityFeedBack()
        {
            InitializeComponent();

            // for check accept checkbox
            var trigger = new DataTrigger(typeof(CheckBox))
            {
                Binding = new Binding
                {
                    Source = MyExpander,
                    Path = "IsExpanded"
                },
                Value = "True"
            };
            // The setter unchecks AcceptCheckbox whenever MyExpander is expanded, so consent must
            // be given again after the workplace block is opened.
            trigger.Setters.Add(new Setter
            {
                Property = Xamarin.Forms.CheckBox.IsCheckedProperty,
                Value = "False"
            });

            // The same trigger is declared in the XAML, so after this line AcceptCheckbox carries
            // it twice.
            AcceptCheckbox.Triggers.Add(trigger);


            var triggerFrame = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding
                {
                    Source = MyExpander,
                    Path = "IsExpanded"
                },
                Value = "True"
            };
            // Sets the frame's opacity to 1 while MyExpander is expanded; the XAML holds an
            // identical trigger.
            triggerFrame.Setters.Add(new Setter
            {
                Property = Xamarin.Forms.Frame.OpacityProperty,
                Value = "1"
            });

            MyExpanderFrame.Triggers.Add(triggerFrame);
        }

        /// <summary>
        /// Shared Completed handler for all four workplace entries; it only reads Works.Text,
        /// whichever entry fired.
        /// </summary>
        private void WorkPlaces_Completed(object sender, EventArgs es)
        {
            // With no plant entered, only the plant frame stays visible, so the other three fields
            // are hidden until a plant is given.
            if (string.IsNullOrEmpty(Works.Text))
            {
                WorksFrame.IsVisible = true;
                DepartmentFrame.IsVisible = false;
                SectorFrame.IsVisible = false;
                BrigadeFrame.IsVisible = false;
            }
            else
            {
                // This hides the Entry controls themselves, not their frames, so the bordered
                // frames stay on screen.
                Department.IsVisible = false;
                Sector.IsVisible = false;
                Brigade.IsVisible = false;
            }
        }

        private async void ThemePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string theme = "";
                // The topic code is the picker index plus one, e.g. index 2 gives "3". Indexes
                // outside 0..5, including -1, leave it empty.
                switch (ThemePicker.SelectedIndex)
                {
                    case 0: theme = "1"; break;
                    case 1: theme = "2"; break;
                    case 2: theme = "3"; break;
                    case 3: theme = "4"; break;
                    case 4: theme = "5"; break;
                    case 5: theme = "6"; break;
                }

                // Choosing a topic sends the report at once, with the text typed so far in
                // Message.
                await mDataAccessManager.SMS(Message.Text, theme, "");
                // Success is read from the reply text: "Верно" or "почта" anywhere in the content
                // counts as delivered. Any other reply shows nothing and keeps the page open.
                if (mDataAccessManager.lastMsg.Content.Contains("Верно"))
                {
                    await App.Current.MainPage.DisplayAlert("", "Ваше сообщение направлено " + mDataAccessManager.lastMsg.Content, "Ок");
                    try
                    {
                        // If leaving the page fails, the user is taken to a fresh MainPage
                        // instead.
                        await Navigation.PopAsync();
                    }
                    catch (Exception ex)
                    {
                        await Navigation.PushAsync(new MainPage());
                    }
                }
                else if(mDataAccessManager.lastMsg.Content.Contains("почта"))
                {
                    await App.Current.MainPage.DisplayAlert("", "Ваше сообщение направлено " + mDataAccessManager.lastMsg.Content, "Ок");
                    try
                    {
                        await Navigation.PopAsync();
                    }
                    catch (Exception ex)
                    {
                        await Navigation.PushAsync(new MainPage());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to App Center and shown on ErrorPage.
                Crashes.TrackError(ex);
                await Navigation.PushAsync(new ErrorPage(ex));
            }
        }
        #region photo
        /// <summary>
        /// Picks a photo from the gallery into the first slot. CustomPhotoSize is set here, but
        /// PhotoSize is Medium.
        /// </summary>
        async void Handle_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Ошибка", "Нельзя выбрать фото", "Ок");
                    return;
                }
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    
                    CustomPhotoSize = 20
                });

                // A null file means the user cancelled, so the slot stays as it was.
                if (file == null)
                    return;

                Photo1.Source = file.Path;
                Photo1Delete.IsVisible = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Navigation.PushAsync(new ErrorPage(ex));
            }

        }

        /// <summary>
        /// Gallery pick for the second slot, raised by the question icon next to "ИЛИ".
        /// </summary>
        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Ошибка", "Нельзя выбрать фото", "Ок");
                    return;
                }
                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                   

                });

                if (file == null)
                    return;

                Photo2.Source = file.Path;
                Photo2Delete.IsVisible = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Navigation.PushAsync(new ErrorPage(ex));
            }

        }
        #endregion

        /// <summary>
        /// Clearing a slot also hides its X label.
        /// </summary>
        void Photo1DeleteTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            Photo1.Source = null;
            Photo1Delete.IsVisible = false;
        }

        void Photo2DeleteTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            Photo2.Source = null;
            Photo2Delete.IsVisible = false;
        }

        void AcceptCheckbox_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
        }

        /// <summary>
        /// Camera shot from the clip icon; it fills the second slot and replaces any photo picked
        /// there.
        /// </summary>
        async void ClipTapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Every shot uses the same directory and file name.
                MediaFile mp = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test.jpg",
                    PhotoSize = PhotoSize.Small
                });

                // A null result means the camera was cancelled.
                if (mp == null)
                    return;

                Photo2.Source = mp.Path;
                Photo2Delete.IsVisible = true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await Navigation.PushAsync(new ErrorPage(ex));
            }
        }

        async void SendButton_Clicked(System.Object sender, System.EventArgs e)
        {
            string messageTheme = "";

            // Same index-to-code mapping as in ThemePicker_SelectedIndexChanged; keep both in step
            // if topics change.
            if (ThemePicker.SelectedIndex == 0)
            {
                messageTheme = "1";
            }
            else
            {
                if (ThemePicker.SelectedIndex == 1)
                {
                    messageTheme = "2";
                }
                else
                {
                    if (ThemePicker.SelectedIndex == 2)
                    {
                        messageTheme = "3";
                    }
                    else
                    {
                        if (ThemePicker.SelectedIndex == 3)
                        {
                            messageTheme = "4";
                        }
                        else
                        {
                            if (ThemePicker.SelectedIndex == 4)
                            {
                                messageTheme = "5";
                            }
                            else
                            {
                                if (ThemePicker.SelectedIndex == 5)
                                {
                                    messageTheme = "6";
                                }
                            }
                        }
                    }
                }
            }
            // Nothing is sent until a topic is chosen. This call passes an empty message and
            // ignores the reply.
            if (ThemePicker.SelectedIndex != -1)
            {

                await mDataAccessManager.SMS("", messageTheme, "");

            }
        }
    }
}
