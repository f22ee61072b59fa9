using System.IO;
using System.Threading.Tasks;

namespace lk.Controls
{
    /// <summary>A picked file with its content.</summary>
    public class FilePickerResult
    {
        public string FileName { get; set; }
        public byte[] DataBytes { get; set; }
    }

    /// <summary>Lets the user pick a file and reads it.</summary>
    public static class FilePicker
    {
        /// <summary>The picked file, or null when the user cancels.</summary>
        public static async Task<FilePickerResult> PickFile()
        {
            var file = await Xamarin.Essentials.FilePicker.PickAsync();
            if (file == null)
                return null;
            return new FilePickerResult { FileName = file.FileName, DataBytes = File.ReadAllBytes(file.FullPath) };
        }
    }
}
