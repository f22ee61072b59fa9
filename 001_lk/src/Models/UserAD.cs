/*
 * Directory user entry whose avatar bytes are exposed to Xamarin.Forms as an image source.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.Models
{
    public class UserAD
    {
        public string FIO { get; set; }
        public string Phone { get; set; }
        public string EMail { get; set; }
        public string Title { get; set; }
        public string Department { get; set; }
        public string Company { get; set; }
        public string OfficeName { get; set; }

        public byte[] Avatar { get; set; }
        /// <summary>
        /// Returns a new ImageSource on each read, and a null Avatar makes MemoryStream throw
        /// ArgumentNullException when the stream is opened.
        /// </summary>
        public ImageSource AvatarSource => ImageSource.FromStream(() => new System.IO.MemoryStream(Avatar));
    }
}
