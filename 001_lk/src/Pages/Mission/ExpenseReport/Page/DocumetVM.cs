/*
 * Loads the list of expense-report files for one mission from the server and lets the user save
 * and open them. The constructor stores the guid, number and page, then starts GetDocument, which
 * fetches JSON, prefixes each file name with the number, refills ServerFile and hides the activity
 * indicator. A tap goes through OnTapDownload, which requests storage permissions, then either
 * hands DownloadFile to a popup as its callback when a local copy exists, or asks for confirmation
 * and calls DownloadFile directly. Each model's IsLoad flag marks a transfer in progress and makes
 * further taps on that file do nothing.
 */
using lk.Core;
using lk.DependencyServices;
using lk.Models;
using lk.Pages.Mission.View;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.Pages.Mission.ExpenseReport.Page
{
    public class DocumetVM : INotifyPropertyChanged

    {

        string Guid;
        string Number;

        Xamarin.Forms.Page Page;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigned from outside and run after the list changes; every call is null-conditional, so
        /// nothing happens while it is unset.
        /// </summary>
        public System.Windows.Input.ICommand ForceUpdateSizeServerFileCommand { get; set; }

        public Command<FileUploadUModel> TapDownload { get; }

        /// <summary>
        /// GetDocument is async void, so the constructor returns before any data arrives and
        /// ServerFile starts empty.
        /// </summary>
        public DocumetVM(string Guid, string Number, Xamarin.Forms.Page Page)
        {
            this.Guid = Guid;
            this.Number = Number;
            this.Page = Page;

            this.TapDownload = new Command<FileUploadUModel>(OnTapDownload);

            GetDocument();
        }

        private async void GetDocument()
        {
            // The short delay lets the constructor return first, which gives a caller time to
            // assign ForceUpdateSizeServerFileCommand before the list is filled.
            await Task.Delay(50);
            try
            {
                string data = await HttpHelper.Get(Glob.APP_PATH + string.Format("/api/Mission/GetFilesExpense?Guid={0}&test={1}",
                    Guid, Glob.isTestKom), 0);

                // Both a null result and the quoted JSON string "null" leave the current list
                // untouched; it is cleared only when a real payload arrives.
                if (data != null && data != "\"null\"")
                {
                    this.ServerFile.Clear();
                    List<FileUploadUModel> ListServerFile = JsonConvert.DeserializeObject<List<FileUploadUModel>>(data);
                    if (ListServerFile != null)
                        foreach (var serverFile in ListServerFile)
                        {
                            // For Number "15" and FileName "receipt.pdf", the stored name becomes
                            // "15_receipt.pdf"; that prefixed name is what ExistsFile and SaveFile
                            // later use.
                            serverFile.FileName = Number + "_" + serverFile.FileName;
                            this.ServerFile.Add(serverFile);
                        }
                    ForceUpdateSizeServerFileCommand?.Execute(null);
                }
            }
            catch (Exception)
            {
            }

            // Exceptions above are swallowed, so this runs after every attempt. IsVisibleInfo has
            // no setter and collection changes do not notify it, so this call is what refreshes
            // it.
            OnPropertyChanged("IsVisibleInfo");
            // The indicator is hidden whether the request worked or not, and nothing sets it back
            // to true, so later reloads show no indicator.
            this.actIndVisible = false;
            ForceUpdateSizeServerFileCommand?.Execute(null);
        }

        public async void OnTapDownload(FileUploadUModel fileModel)
        {
            // A model with IsLoad already true is mid-transfer, so the tap is ignored.
            if (fileModel.IsLoad == false)
            {
                PermissionStatus statusWrite = await Permissions.RequestAsync<Permissions.StorageWrite>();
                PermissionStatus statusRead = await Permissions.RequestAsync<Permissions.StorageRead>();
                if (statusWrite == PermissionStatus.Granted && statusRead == PermissionStatus.Granted)
                {
                    ISaveFile saveService = DependencyService.Get<ISaveFile>();
                    string filePath = saveService.ExistsFile(fileModel.FileName);
                    // ExistsFile returns an empty string when no local copy is found; any other
                    // value is the existing path offered for opening.
                    if (filePath != "")
                        await PopupNavigation.Instance.PushAsync(new ModalInfoView("Загрузка",
                            "Файл \"" + fileModel.FileNameForDisplay + "\" уже скачан. Хотите скачать его повторно или открыть существующий?",
                            "Скачать", "Открыть", fileModel, filePath, DownloadFile));
                    else
                    {
                        bool IsDownload = await Page.DisplayAlert("Подтверждение", "Скачать файл?", "Да", "Отмена");
                        if (IsDownload)
                            this.DownloadFile(true, fileModel, filePath);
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
            // Setting IsLoad before the one-second delay blocks repeat taps on the same file
            // during the wait.
            fileModel.IsLoad = true;
            await Task.Delay(1000);
            if (isDownload)
            {
                PermissionStatus status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (status == PermissionStatus.Granted)
                {
                    // The bytes already sit in the model from the list request; their MD5 is
                    // compared with the server's value before anything is written.
                    try
                    {
                        //проверка на соответствие md5 контрольных сумм и загрузка
                        if (fileModel.Md5 == CryptoHelper.ComputeMD5Checksum(fileModel.ByteArray))
                        {

                            //Сохраняем файл
                            try
                            {
                                ISaveFile saveService = DependencyService.Get<ISaveFile>();
                                // An empty returned path means the save failed, so the error alert
                                // is shown instead of the open prompt.
                                string savePath = saveService.SaveFile(fileModel.ByteArray, fileModel.FileName, "");
                                fileModel.IsLoad = false;

                                if (savePath != "")
                                {
                                    var IsOpen = await Page.DisplayAlert("Успешно", "Файл загружен в \"" + savePath + "\". Хотите открыть файл?", "Ок", "Отмена");
                                    if (IsOpen)
                                    {
                                        await Launcher.OpenAsync(new OpenFileRequest()
                                        {
                                            File = new ReadOnlyFile(savePath)
                                        });
                                    }
                                }
                                else Page.DisplayAlert("Ошибка", "Не удалось сохранить файл", "Ок");
                            }
                            catch (Exception)
                            {
                                Page.DisplayAlert("Ошибка", "Не удалось сохранить файл", "Ок");
                            }
                        }
                        else
                        {
                            //Контрольная сумма не совпала, перезагрузим весь список
                            GetDocument();
                            // GetDocument is not awaited, so the list reloads in the background
                            // while this alert is shown.
                            Page.DisplayAlert("Ошибка", "Не удалось загрузить файл", "Ок");
                        }
                    }
                    catch (Exception)
                    {
                        Page.DisplayAlert("Ошибка", "Не удалось сохранить файл", "Ок");
                    }
                }
                else
                {
                    Page.DisplayAlert("Ошибка", "Нет прав на запись файла", "Ок");
                }

            }
            else
            {
                // With isDownload false, the file found by ExistsFile is opened as it is, and
                // nothing is downloaded again.
                await Launcher.OpenAsync(new OpenFileRequest()
                {
                    File = new ReadOnlyFile(filePath)
                });
            }
            // Resets the busy flag after either branch, so the file can be tapped again.
            fileModel.IsLoad = false;
        }

        public bool IsVisibleInfo
        {
            get
            {
                // True when the list is empty, including when loading failed, so the page can show
                // its info text instead.
                return this.ServerFile.Count == 0;
            }
        }

        bool _actIndVisible = true;
        public bool actIndVisible
        {
            get { return _actIndVisible; }
            set
            {
                // Skipping equal values keeps repeated assignments from raising redundant
                // notifications.
                if (_actIndVisible != value)
                {
                    _actIndVisible = value;
                    OnPropertyChanged("actIndVisible");
                }
            }
        }

        ObservableCollection<FileUploadUModel> _serverFile = new ObservableCollection<FileUploadUModel>();

        /// <summary>
        /// Информация о файлах загруженных на сервер
        /// </summary>
        public ObservableCollection<FileUploadUModel> ServerFile
        {
            get { return _serverFile; }
            set
            {
                // Only replacing the whole collection reaches here; GetDocument edits it in place,
                // so it runs the resize command itself.
                if (_serverFile != value)
                {
                    _serverFile = value;
                    OnPropertyChanged("ServerFile");

                    ForceUpdateSizeServerFileCommand?.Execute(null);
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
