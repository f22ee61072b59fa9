/*
 * Lets the user pick either a photo from the gallery or one or more PDF, PNG or JPEG files, writes
 * each chosen file's bytes out through the platform ISaveFile service, and opens the path it
 * returns in the system viewer. The constructor builds the view model from an identifier and a
 * number, hands it this page and puts the number in the title. The click handler branches on the
 * alert answer: accept takes the media-plugin photo route, cancel takes the file-picker route
 * after asking for storage-write permission.
 */
using lk.DependencyServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDocumetPage : ContentPage
    {
        AddDocumetVM addDocumetVM;
        public AddDocumetPage()
        {
            string guid = "";
            string number = "test2";
            InitializeComponent();
            // The view model is stored in a field as well as set as BindingContext, and it gets a
            // reference to this page.
            BindingContext = addDocumetVM = new AddDocumetVM(guid, number, this);
            Title = "Командировка (" + number + ")";
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true for the accept button (the first label) and false for the
            // other, so the first choice leads to the gallery and the second to the file picker.
            var answer = await DisplayAlert("IOS", "Какой способ", "Фото", "Документ");
            if (answer)
            {
                // Initialize is awaited before IsPickPhotoSupported is read.
                await CrossMedia.Current.Initialize();
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    var photo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Full,
                        CompressionQuality = 80
                    });
                    // PickPhotoAsync gives null when the user cancels, so nothing is saved then.
                    if (photo != null)
                    {
                        ISaveFile downloader = DependencyService.Get<ISaveFile>();
                        var pathParts = photo.Path.Split('\\', '/');
                        // The last segment after a slash or backslash is passed as the file name; the
                        // string ISaveFile returns is what gets opened.
                        string url = downloader.SaveFile(File.ReadAllBytes(photo.Path), pathParts.Last(), "");
                        await Launcher.OpenAsync(new OpenFileRequest()
                        {
                            File = new ReadOnlyFile(url)
                        });

                    }
                }
                else
                {
                    // Reached only when the device cannot pick photos.
                    await DisplayAlert(
                        "Ошибка", "Внутренняя ошибка приложения. Пожалуйста, обратитесь в тех. поддержку", "Ок");
                }
            }
            else
            {
                var status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                // If permission is refused the handler ends without a message.
                if (status == PermissionStatus.Granted)
                {
                    ISaveFile downloader = DependencyService.Get<ISaveFile>();
                    // Android filters by MIME type and iOS by uniform type identifier; other
                    // platforms get no entry.
                    var customFileType =
                    new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                        {
                            { DevicePlatform.Android, new[] { "image/png", "image/jpeg", "application/pdf" } },
                            { DevicePlatform.iOS, new[] { "com.adobe.PDF", "public.PNG", "public.JPEG" } },
                        });
                    IEnumerable<FileResult> result = await FilePicker.PickMultipleAsync(new PickOptions
                    {
                        FileTypes = customFileType,
                        PickerTitle = @".pdf/.png/.jpg"
                    });
                    // A cancelled pick leaves result null.
                    if (result != null)
                    {
                        // Each file is saved and then opened in turn, and each open is awaited
                        // before the next file is saved.
                        foreach (var r in result)
                        {
                            // The picker's FileName is used as given, so the path does not need
                            // splitting as in the photo route.
                            string url = downloader.SaveFile(File.ReadAllBytes(r.FullPath), r.FileName, "");
                            await Launcher.OpenAsync(new OpenFileRequest()
                            {
                                File = new ReadOnlyFile(url)
                            });
                        }
                    }
                }
            }
        }

        async Task GetDocument()
        {
            
        }
    }
}
