/*
 * Backs a page listing the files tied to one Guid: files already on the server (ServerFile) and
 * files queued for upload (NewFile). GetDocument fills ServerFile from the GetFiles endpoint when
 * the view model is built, and again after each send. AddFile and OnTapDelete edit NewFile, and
 * SendFile uploads the queued items one by one, then removes the ones the server accepted.
 * OnTapDownload checks storage permissions and looks for a local copy before handing off to
 * DownloadFile. Several bound properties are computed from the two collections, so every method
 * that changes them raises those properties' notifications by name and calls the ForceUpdateSize
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using lk.Models;
using lk.DependencyServices;
using lk.Core;
using Rg.Plugins.Popup.Services;
using lk.Pages.Mission.View;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace lk.Pages.Mission
{
    public class AddDocumetVM2 : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Assigned from outside through the public setter and always called with the
        /// null-conditional operator, so nothing happens until the owner sets it.
        /// </summary>
        public ICommand ForceUpdateSizeNewFileCommand { get; set; }
        public ICommand ForceUpdateSizeServerFileCommand { get; set; }
        public Command<FileUploadUModel> TapDelete { get; }
        public Command<FileUploadUModel> TapDownload { get; }
        public Command<FileUploadUModel> TapRename { get; }
        public ICommand SendFileCommand { get; set; }
        private ObservableCollection<FileUploadUModel> _newFile = new ObservableCollection<FileUploadUModel>();
        /// <summary>
        /// Starts true so the activity indicator shows until the first GetDocument run finishes,
        /// whether that run succeeds or fails.
        /// </summary>
        private bool _actIndVisible = true;
        private ObservableCollection<FileUploadUModel> _serverFile = new ObservableCollection<FileUploadUModel>();

        private string Guid;
        private string Number;
        private Page Page;
        /// <summary>
        /// Guid selects the server file list, and Page hosts every alert this class shows.
        /// GetDocument is started without being awaited, so the constructor returns before any
        /// network work is done.
        /// </summary>
        public AddDocumetVM2(string Guid, string Number, Page Page)
        {
            this.Guid = Guid;
            this.Number = Number;
            this.Page = Page;
            TapDelete = new Command<FileUploadUModel>(OnTapDelete);
            TapDownload = new Command<FileUploadUModel>(OnTapDownload);
            TapRename = new Command<FileUploadUModel>(OnTapRename);
            SendFileCommand = new Command(SendFile);
            GetDocument();
        }

        /// <summary>
        /// Puts six entries that carry only a file name into both ServerFile and NewFile. It then
        /// raises the same notifications as the real loading and editing paths, so the layout can
        /// be exercised without a server.
        /// </summary>
        private async void GetTestDocument()
        {
            foreach (var item in new List<FileUploadUModel>()
            {
                new FileUploadUModel()
                {
                    FileName = "11111111.png",
                },
                 new FileUploadUModel()
                {
                    FileName = "22222222.png",
                },
                  new FileUploadUModel()
                {
                    FileName = "33333333.png",
                },
                   new FileUploadUModel()
                {
                    FileName = "44444444.png",
                },
                   new FileUploadUModel()
                {
                    FileName = "77777777.png",
                },
                    new FileUploadUModel()
                {
                    FileName = "99999999.png",
                },
            })
            {
                ServerFile.Add(item);
                this.NewFile.Add(item);
            }
            ForceUpdateSizeServerFileCommand?.Execute(null);
            OnPropertyChanged("IsVisibleInfo");
            actIndVisible = false;
            ForceUpdateSizeNewFileCommand?.Execute(null);
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("TextColor");
            OnPropertyChanged("IsEnable");
        }

        private async void GetDocument()
        {

            // Because the method is async void, this await lets the constructor return before the
            // request starts. That gives the owner a window to assign the ForceUpdateSize commands
            // before they are invoked.
            await Task.Delay(50);
            try
            {
                string json = await Core.HttpHelper.Get(Core.Glob.APP_PATH + $"/api/Mission/GetFiles?Guid={Guid}&test={Core.Glob.isTestKom}");
                // A null result and a body that is the quoted JSON string null both leave
                // ServerFile unchanged. Only other bodies clear it and refill it.
                if (json != null && json != "\"null\"")
                {
                    ServerFile.Clear();
                    List<FileUploadUModel> files = JsonConvert.DeserializeObject<List<FileUploadUModel>>(json);
                    if (files != null)
                    {
                        foreach (var item in files)
                        {
                            ServerFile.Add(item);
                        }
                    }
                    ForceUpdateSizeServerFileCommand?.Execute(null);
                }
            }
            catch (Exception e)
            {

            };
            // IsVisibleInfo is computed from ServerFile.Count, which raises no notification of its
            // own, so it is raised here by name.
            OnPropertyChanged("IsVisibleInfo");
            actIndVisible = false;
            ForceUpdateSizeServerFileCommand?.Execute(null);
        }

        public async void OnTapDelete(FileUploadUModel fileModel)
        {
            // BackgroundColor, TextColor and IsEnable all depend on NewFile.Count. Each change to
            // NewFile must be followed by these three notifications.
            NewFile.Remove(fileModel);
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("TextColor");
            OnPropertyChanged("IsEnable");
            ForceUpdateSizeNewFileCommand?.Execute(null);
        }

        public async void OnTapRename(FileUploadUModel fileModel)
        {
            // The popup receives the current display name and a callback. Only FileNameForDisplay
            // changes, while FileName, which is used for lookup and saving, stays as it was.
            await PopupNavigation.Instance.PushAsync(new RenameFileView(fileModel.FileNameForDisplay, (name) =>
            {
                fileModel.FileNameForDisplay = name;
                // The collection instance does not change, so this notification only makes
                // bindings re-read the NewFile property.
                OnPropertyChanged(nameof(NewFile));
            }));
        }

        public async void OnTapDownload(FileUploadUModel fileModel)
        {
            // IsLoad is set for the whole run of DownloadFile, so taps on a file that is already
            // being fetched or opened are ignored.
            if (!fileModel.IsLoad)
            {
                var statusWrite = await Xamarin.Essentials.Permissions
                    .RequestAsync<Xamarin.Essentials.Permissions.StorageWrite>();
                var statusRead = await Xamarin.Essentials.Permissions
                    .RequestAsync<Xamarin.Essentials.Permissions.StorageRead>();
                if(statusWrite == PermissionStatus.Granted && statusRead == PermissionStatus.Granted)
                {
                    ISaveFile iSaveFile = DependencyService.Get<ISaveFile>();
                    string filePath = iSaveFile.ExistsFile(fileModel.FileName);
                    // A non-empty path from ExistsFile counts as an existing copy. The popup then
                    // receives DownloadFile as its callback, and the callback's first argument
                    // picks between fetching the file again and opening filePath.
                    if (filePath != "")
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalInfoView("Загрузка", $"Файл \"{fileModel.FileNameForDisplay}\" уже скачан. Хотите скачать его повторно или открыть существующий?", 
                            "Скачать", "Открыть", fileModel, filePath, DownloadFile));
                    }
                    else
                    {
                        if (await Page.DisplayAlert("Подтверждение", $"Скачать файл?", "Да", "Отмена"))
                        {
                            // filePath is empty here, but with isDownload true DownloadFile does
                            // not read it.
                            DownloadFile(true, fileModel, filePath);
                        }
                    }
                }
                else
                {
                    Page.DisplayAlert("Ошибка", "Недостаточно прав", "Ок");
                }
            }
        }

        public async void DownloadFile(bool isDownload, FileUploadUModel fileModel, string filePath)
        {
            // Every branch below ends at the final reset, so IsLoad returns to false on success,
            // on failure and on caught exceptions.
            fileModel.IsLoad = true;

            await Task.Delay(1000);
            if (isDownload)
            {
                var statusWrite = await Xamarin.Essentials.Permissions
                    .RequestAsync<Xamarin.Essentials.Permissions.StorageWrite>();
                if (statusWrite == PermissionStatus.Granted)
                {
                    try
                    {
                        // The whole model is sent as the request body. The reply is expected to be
                        // a model carrying the file bytes and an Md5 value.
                        string json = await Core.HttpHelper.Put(Core.Glob.APP_PATH + $"/api/Mission/GetFile?test={Core.Glob.isTestKom}", JsonConvert.SerializeObject(fileModel));
                        if (json != null && json != "\"null\"")
                        {
                            FileUploadUModel file = JsonConvert.DeserializeObject<FileUploadUModel>(json);
                            // The file is saved only when the MD5 of the received bytes matches
                            // the Md5 field sent with them. On a mismatch the file is reported as
                            // not loaded.
                            if (file.Md5 == CryptoHelper.ComputeMD5Checksum(file.ByteArray))
                            {
                                try
                                {
                                    ISaveFile iSaveFile = DependencyService.Get<ISaveFile>();
                                    // An empty savePath is treated as a failed save.
                                    string savePath = iSaveFile.SaveFile(file.ByteArray, file.FileName, "");
                                    fileModel.IsLoad = false;                                    
                                    if (savePath != "")
                                    {
                                        if (await Page.DisplayAlert("Успешно", $"Файл загружен в \"{savePath}\". Хотите открыть файл?", "Ок", "Отмена"))
                                        {
                                            await Launcher.OpenAsync(new OpenFileRequest()
                                            {
                                                File = new ReadOnlyFile(savePath)
                                            });
                                        }
                                    }
                                    else
                                    {
                                        Page.DisplayAlert("Ошибка", $"Не удалось сохранить файл", "Ок");
                                    }
                                }
                                catch (Exception e)
                                {
                                    Page.DisplayAlert("Ошибка", $"Не удалось сохранить файл", "Ок");
                                }
                            }
                            else
                            {
                                Page.DisplayAlert("Ошибка", "Не удалось загрузить файл", "Ок");
                            }
                        }
                        else
                        {
                            Page.DisplayAlert("Ошибка", "Не удалось загрузить файл", "Ок");
                        }
                    }
                    catch (Exception e)
                    {
                        Page.DisplayAlert("Ошибка", "Не удалось загрузить файл", "Ок");
                    }                    
                }
                else
                {
                    Page.DisplayAlert("Ошибка", "Нет прав на запись файла", "Ок");
                }
            }
            else
            {
                // Opens the copy found by OnTapDownload without any network request. Launcher
                // failures are shown as an alert.
                try
                {
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(filePath)
                    });
                }
                catch (Exception e)
                {
                    Page.DisplayAlert("Ошибка", "Не удалось открыть файл", "Ок");
                }
            }
            fileModel.IsLoad = false;
        }

        /// <summary>
        /// Entry point for adding a picked file to the upload queue. It raises the same
        /// notifications as OnTapDelete.
        /// </summary>
        public void AddFile(FileUploadUModel file)
        {
            NewFile.Add(file);
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("TextColor");
            OnPropertyChanged("IsEnable");
            ForceUpdateSizeNewFileCommand?.Execute(null);
        }

        public async void SendFile()
        {
            // This alert is not awaited, so the delay and the uploads start while it is still
            // showing.
            Page.DisplayAlert("Загрузка", $"Идет отправка, не закрывайте страницу до завершения загрузки", "Ок");
            await Task.Delay(1000);
            List<FileUploadUModel> _SendedFiles = new List<FileUploadUModel>();

            // ToList takes a snapshot, so the queue can change without breaking the loop. Items
            // are sent one after another, and only a body of exactly the quoted string true counts
            // as accepted.
            foreach (var item in NewFile.ToList())
            {
                if (await Core.HttpHelper.Put(Core.Glob.APP_PATH + $"/api/Mission/LoadForServer?test={Core.Glob.isTestKom}", JsonConvert.SerializeObject(item)) == "\"true\"")
                {
                    _SendedFiles.Add(item);
                }

            }

            // Both counts are taken before any removal. For example, with 3 queued files of which
            // 2 are accepted, the final alert reports 2 of 3, and the rejected file stays in
            // NewFile for another send.
            int countNewFiles = NewFile.Count();
            int countSendedFiles = _SendedFiles.Count();

            foreach (var item in _SendedFiles)
            {
                NewFile.Remove(item);
            }
            ForceUpdateSizeNewFileCommand?.Execute(null);
            // Not awaited. ServerFile is refreshed in the background after the alerts below have
            // been queued.
            GetDocument();
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("TextColor");
            OnPropertyChanged("IsEnable");
            ForceUpdateSizeNewFileCommand?.Execute(null);
            Page.DisplayAlert("Загрузка", $"Отправка завершена. Отправлено {countSendedFiles} из {countNewFiles}", "Ок");
        }

        public bool IsVisibleInfo
        {
            get
            {
                // True only while ServerFile is empty.
                return ServerFile.Count == 0 ? true : false;
            }
        }
        public string BackgroundColor
        {
            get
            {
                // A non-empty upload queue selects the hex color. Otherwise the named color
                // LightGray is returned, and TextColor switches between black and white on the
                // same test.
                if (NewFile.Count != 0)
                {
                    return "#6397C4";
                }
                return "LightGray";
            }
        }
        public Color TextColor
        {
            get
            {
                if (NewFile.Count != 0)
                {
                    return Color.Black;
                }
                return Color.White;
            }
        }

        public bool IsEnable
        {
            get
            {
                // Enables sending only when at least one file is queued.
                return NewFile.Count != 0 ? true : false;
            }
        }


        public bool actIndVisible
        {
            get { return _actIndVisible; }
            set
            {
                // Raises a notification only on a real change, so repeated false assignments from
                // GetDocument do not refresh the view again.
                if (_actIndVisible != value)
                {
                    _actIndVisible = value;
                    OnPropertyChanged("actIndVisible");
                }
            }
        }

        public ObservableCollection<FileUploadUModel> NewFile
        {
            get
            {
                return _newFile;
            }
            set
            {
                // Replacing the collection changes the object bindings watch. Direct Add and
                // Remove calls do not pass through this setter.
                if (_newFile != value)
                {
                    _newFile = value;
                    OnPropertyChanged("NewFile");
                    ForceUpdateSizeNewFileCommand?.Execute(null);
                }
            }
        }

        public ObservableCollection<FileUploadUModel> ServerFile
        {
            get
            {
                return _serverFile;
            }
            set
            {
                if (_serverFile != value)
                {
                    _serverFile = value;
                    OnPropertyChanged("ServerFile");
                    ForceUpdateSizeServerFileCommand?.Execute(null);
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name. Callers outside property setters
        /// therefore pass the property name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
