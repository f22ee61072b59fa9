/*
 * Implements the shared file-saving service on Android by writing bytes into the public Downloads
 * directory and by looking up files there by name. Xamarin.Forms registers it as a dependency.
 * Both methods return an empty string on failure instead of throwing, so callers must test the
 * returned path.
 */
using lk.DependencyServices;
using Android.Widget;
using System;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Provider;
using Java.IO;

[assembly: Xamarin.Forms.Dependency(typeof(lk.Droid.DependencyServices.AndroidDownloader))]
namespace lk.Droid.DependencyServices
{
    public class AndroidDownloader : ISaveFile
    {
        public string SaveFile(byte[] data, string name, string folder)
        {
            try
            {
                var directory = global::Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                // Creating the directory first lets WriteAllBytes succeed when Downloads does not
                // exist yet. The call does nothing if the directory is already there.
                System.IO.Directory.CreateDirectory(directory.AbsolutePath);
                var fileName = System.IO.Path.Combine(directory.AbsolutePath, name);
                // Any existing file with the same name is overwritten.
                System.IO.File.WriteAllBytes(fileName, data);
                return fileName;
            }
            catch (System.Exception)
            {
                return "";
            }
        }
        public string ExistsFile(string name)
        {
            try
            {
                var directory = global::Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
                var fileName = System.IO.Path.Combine(directory, name);
                if (System.IO.File.Exists(fileName))
                {
                    return fileName;
                }
                else
                {
                    return "";
                }
            }
            catch (System.Exception)
            {
                return "";
            }
        }

    }
}
