/*
 * Lets the user attach PDF, PNG or JPEG files to a record identified by a guid and number. The add
 * button opens a popup whose callback, addFile, sends control to either a document picker or a
 * photo gallery picker. Both paths read the chosen file into memory, compute its MD5 checksum,
 * stamp it with the page's Guid and hand it to the view model. If a file with the same name is
 * already in the view model's NewFile collection, the user is asked before it is added.
 */
using lk.Core;
using lk.Models;
using lk.Pages.Mission.View;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDocumetPage2 : ContentPage
    {
        /// <summary>
        /// The same instance is also the page's BindingContext, so XAML bindings and the picker
        /// code work on one object.
        /// </summary>
        public AddDocumetVM2 addDocumetVM2;
        /// <summary>
        /// Kept so every file model built below carries the record's guid.
        /// </summary>
        private string Guid;
        public AddDocumetPage2(string Guid, string Number)
        {
            InitializeComponent();
            this.Guid = Guid;
            // The page passes itself to the view model, so the view model can call back into it.
            this.BindingContext = addDocumetVM2 = new AddDocumetVM2(Guid, Number, this);
            // For example, Number "15" gives the title "Командировка (15)".
            Title = "Командировка (" + Number + ")";
        }

        private async void AddButton_Clicked(object sender, EventArgs e)
        {
            // The popup gets an empty model, an empty path and addFile as its callback. Its two
            // choices are labelled "Документ" and "Изображение".
            await PopupNavigation.Instance.PushAsync(new ModalInfoView("Файл", "Выберите тип файла", "Документ", "Изображение", new FileUploadUModel(), "", addFile));
        }
        /// <summary>
        /// A true isDownload picks documents; false picks from the photo gallery. The fileModel and
        /// filePath arguments are not used here.
        /// </summary>
        public async void addFile(bool isDownload, FileUploadUModel fileModel, string filePath)
        {
            if (isDownload)
            {
                AddFilePicker();
            }
            else
            {
                AddCrossMedia();
            }
        }

        private async void AddFilePicker()
        {
            // Waits one second before asking for permissions; the gallery path waits the same way.
            await Task.Delay(1000);
            var storWrite = await Permissions.RequestAsync<Permissions.StorageWrite>();
            var storRead = await Permissions.RequestAsync<Permissions.StorageRead>();
            // Both write and read storage access must be granted; otherwise only the error alert
            // is shown.
            if (storWrite == PermissionStatus.Granted && storRead == PermissionStatus.Granted)
            {
                // Only Android and iOS get type filters here. Each allows PNG, JPEG and PDF.
                var customFileType =
       new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
       {
            { DevicePlatform.Android, new[] { "image/png","image/jpeg","application/pdf" } }, // Mime types can be found here: http://stackoverflow.com/a/26540606/183950
            { DevicePlatform.iOS, new[] { "com.adobe.PDF","public.PNG","public.JPEG" } }, // UTType values: https://developer.apple.com/library/ios/documentation/Miscellaneous/Reference/UTIRef/Articles/System-DeclaredUniformTypeIdentifiers.html#//apple_ref/doc/uid/TP40009259-SW1
        });
                var result = await FilePicker.PickMultipleAsync(new PickOptions
                {
                    FileTypes = customFileType,
                    PickerTitle = ".pdf/.png/.jpg"
                });

                // A null result adds nothing.
                if (result != null)
                {
                    foreach (var item in result)
                    {
                        // The whole file is read into memory. The display name drops the
                        // extension, so "scan.pdf" shows as "scan".
                        FileUploadUModel fileModel = new FileUploadUModel()
                        {
                            FileName = item.FileName,
                            Guid = Guid,
                            ByteArray = System.IO.File.ReadAllBytes(item.FullPath),
                            FileDisplayName = Path.GetFileNameWithoutExtension(item.FileName)

                        };
                        fileModel.Md5 = CryptoHelper.ComputeMD5Checksum(fileModel.ByteArray);


                        // Duplicates are matched by file name only, not by checksum. A duplicate
                        // the user confirms is added next to the existing entry.
                        if (!(addDocumetVM2.NewFile.Any(x => x.FileName == item.FileName)))
                        {
                            addDocumetVM2.AddFile(fileModel);
                        }
                        else
                        {
                            // Each duplicate in a multi-file pick raises its own prompt.
                            if (await DisplayAlert("Предупреждение", fileModel.FileName + " \rФайл с таким именем уже добавлен.", "Добавить", "Отмена"))
                            {
                                addDocumetVM2.AddFile(fileModel);
                            }
                        }


                    }



                }
            }
            else
            {
                DisplayAlert("Ошибка", "Недостаточно прав", "Ок");
            }
        }
        private async void AddCrossMedia()
        {
            try
            {
                await Task.Delay(1000);
                // The media plugin must be initialized before its support flags are read.
                await CrossMedia.Current.Initialize();

                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions());

                    if (file != null)
                    {
                        // The name comes from the picked path, so ".../IMG_1.jpg" gives FileName
                        // "IMG_1.jpg" and display name "IMG_1".
                        FileUploadUModel fileModel = new FileUploadUModel()
                        {
                            FileName = Path.GetFileName(file.Path),
                            Guid = Guid,
                            ByteArray = System.IO.File.ReadAllBytes(file.Path),
                            FileDisplayName = Path.GetFileNameWithoutExtension(file.Path)

                        };
                        fileModel.Md5 = CryptoHelper.ComputeMD5Checksum(fileModel.ByteArray);



                        if (!(addDocumetVM2.NewFile.Any(x => x.FileName == fileModel.FileName)))
                        {
                            addDocumetVM2.AddFile(fileModel);
                            // Returning here skips the duplicate prompt below.
                            return;
                        }
                        if (await DisplayAlert("Предупреждение", fileModel.FileName + " \rФайл с таким именем уже добавлен.", "Добавить", "Отмена"))
                        {
                            addDocumetVM2.AddFile(fileModel);
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Ошибка", "Внутренняя ошибка приложения. Пожалуйста, обратитесь в тех. поддержку", "Ок");
                }
            }
            catch (Exception ex)
            {
                // Any exception from initialising, picking or reading the photo ends up in this
                // generic alert, and no file is added.
                await DisplayAlert("Ошибка", "Внутренняя ошибка приложения.", "Ок");

            }
        }

    }


}
