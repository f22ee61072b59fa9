/*
 * View model for a mission's document page: it loads the list of files already on the server and
 * keeps a separate list of files the user adds locally, raising change notifications so the bound
 * page refreshes. The constructor stores the Guid, Number and Page, creates both collections and
 * the delete and send commands, then starts GetDocument without waiting for it. GetDocument fills
 * ServerFile and then hides the activity indicator. AddFile and OnTapDelete change NewFile and
 * re-raise the properties derived from it. The ForceUpdateSize commands are settable and may be
 * null, so every call to them goes through a null-conditional.
 */
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace lk.Pages.Mission
{
    public class AddDocumetVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list for NewFile, the files picked locally in this view.
        /// </summary>
        private ObservableCollection<FileModel> _newFile;
        /// <summary>
        /// Backing list for ServerFile, filled from the GetFiles response.
        /// </summary>
        private ObservableCollection<FileUploadUModel> _serverFile;

        private string Guid;
        private string Number;
        private Page Page;

        public event PropertyChangedEventHandler PropertyChanged;
        public Command<FileModel> TapDelete { get; }
        public ICommand ForceUpdateSizeNewFileCommand { get; set; }
        public ICommand ForceUpdateSizeServerFileCommand { get; set; }
        public ICommand SendFileCommand { get; set; }
        /// <summary>
        /// Starts true so the indicator shows until GetDocument finishes.
        /// </summary>
        private bool _actIndVisible = true;

        public AddDocumetVM(string Guid, string Number, Page Page)
        {
            this.Guid = Guid;
            this.Number = Number;
            this.Page = Page;

            _newFile = new ObservableCollection<FileModel>();
            _serverFile = new ObservableCollection<FileUploadUModel>();
            TapDelete = new Command<FileModel>(OnTapDelete);

            SendFileCommand = new Command(SendFile);
            // GetDocument is async void, so the constructor returns before the server list
            // arrives.
            GetDocument();
        }

        private async void GetDocument()
        {
            // The await yields, so the rest of the constructor and its caller run before the
            // request starts.
            await Task.Delay(50);

            var result = await HttpHelper.Get(Glob.APP_PATH + String.Format("/api/Mission/GetFiles?Guid={0}&test={1}", Guid, Glob.isTestKom), 0);

            // A null result or the quoted JSON literal "null" skips the refresh and leaves the
            // current list as it is.
            if (result != null && result != "\"null\"")
            {
                // Clearing first means a repeated call replaces the list instead of appending
                // duplicates.
                ServerFile.Clear();

                var mods = JsonConvert.DeserializeObject<List<FileUploadUModel>>(result);

                if (mods != null)
                {
                    foreach (var mod in mods)
                    {
                        ServerFile.Add(mod);
                    }
                }

                ForceUpdateSizeServerFileCommand?.Execute(null);
            }

            // IsVisibleInfo is computed from ServerFile.Count and has no setter, so its change
            // must be raised by hand; this also runs when the request returned nothing.
            OnPropertyChanged("IsVisibleInfo");
            // The indicator is hidden on both paths, whether or not data came back.
            actIndVisible = false;

            ForceUpdateSizeServerFileCommand?.Execute(null);
        }


        public bool actIndVisible
        {
            get
            {
                return _actIndVisible;
            }
            set
            {
                // Notifies only on a real change, so setting the same value raises nothing.
                if (_actIndVisible != value)
                {
                    _actIndVisible = value;
                    OnPropertyChanged("actIndVisible");
                }
            }
        }

        public bool IsVisibleInfo
        {
            get
            {
                // True when the server list is empty, for example after a "null" response.
                return ServerFile.Count == 0;
            }
        }

        /// <summary>
        /// BackgroundColor, TextColor and IsEnable have no setters, so their changes are raised
        /// here after NewFile changes.
        /// </summary>
        public void AddFile(FileModel file)
        {
            NewFile.Add(file);
            ForceUpdateSizeNewFileCommand?.Execute(null);
            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("TextColor");
            OnPropertyChanged("IsEnable");
        }

        #region Command
        public async void SendFile()
        {
        }

        private string ComputeMD5Checksum(byte[] fileData)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] checkSum = md5.ComputeHash(fileData);
            return BitConverter.ToString(checkSum).Replace("-", String.Empty);
        }

        #endregion

        public ObservableCollection<FileModel> NewFile
        {
            get
            {
                return _newFile;
            }
            set
            {
                // Only replacing the whole collection raises NewFile; Add and Remove rely on the
                // collection's own change events.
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
        /// Mirrors AddFile: remove, resize, then re-raise the derived properties.
        /// </summary>
        public async void OnTapDelete(FileModel fileModel)
        {
            NewFile.Remove(fileModel);
            ForceUpdateSizeNewFileCommand?.Execute(null);

            OnPropertyChanged("BackgroundColor");
            OnPropertyChanged("TextColor");
            OnPropertyChanged("IsEnable");
        }

        public string BackgroundColor
        {
            get
            {
                // No files gives Gray with white text; one or more gives #00487c with black text.
                if (NewFile.Count == 0)
                {
                    return "Gray";
                }
                else
                {
                    return "#00487c";
                }
            }
        }

        public Color TextColor
        {
            get
            {
                if (NewFile.Count == 0)
                {
                    return Color.White;
                }
                else
                {
                    return Color.Black;
                }
            }
        }

        public bool IsEnable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// CallerMemberName would supply the caller's name, but every call here passes the name
        /// explicitly.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
    }
}
