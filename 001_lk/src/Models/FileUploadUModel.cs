/*
 * Describes one file for upload, with its bytes, an Md5 string, a Guid and two path strings. It
 * adds two observable members for the UI, both excluded from Newtonsoft.Json serialization, so
 * serialized output carries only the plain properties.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace lk.Models
{
    public class FileUploadUModel : INotifyPropertyChanged
    {
        public string FileName { get; set; }
        public string FileDisplayName { get; set; }
        public byte[] ByteArray { get; set; }
        public string Md5 { get; set; }
        public string Guid { get; set; }
        public string PathFirst { get; set; }
        public string PathSecond { get; set; }

        /// <summary>
        /// Reads and writes FileDisplayName, but only this route raises PropertyChanged; setting
        /// FileDisplayName directly leaves bound views unaware.
        /// </summary>
        [JsonIgnore]
        public string FileNameForDisplay
        { 
            get => FileDisplayName;
            set
            {
                if (FileDisplayName != value)
                {
                    FileDisplayName = value;
                    OnPropertyChanged();
                }
            }
        }


        [JsonIgnore]
        bool isLoad { get; set; }
        [JsonIgnore]
        public bool IsLoad
        {
            get => isLoad;
            set
            {
                if (isLoad != value)
                {
                    isLoad = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "IsLoad" from the
        /// IsLoad setter.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
