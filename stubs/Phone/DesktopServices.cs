// Desktop versions of what 002_lkDroid registers with DependencyService on a phone.
using System;
using System.IO;
using System.Threading.Tasks;
using lk.DependencyServices;
using Xamarin.Essentials;

namespace lk.Phone
{
    /// <summary>Saves into the data folder's Downloads (the phone's public Downloads); folder is not used.</summary>
    public class DesktopSaveFile : ISaveFile
    {
        private static string Downloads => Path.Combine(DataFolder.Path, "Downloads");

        public string SaveFile(byte[] data, string name, string folder)
        {
            try
            {
                Directory.CreateDirectory(Downloads);
                var path = Path.Combine(Downloads, name);
                File.WriteAllBytes(path, data);
                return path;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string ExistsFile(string name)
        {
            try
            {
                var path = Path.Combine(Downloads, name);
                return File.Exists(path) ? path : "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    /// <summary>No other app is installed here, so it opens the store link, and returns false as on Android.</summary>
    public class DesktopAppHandler : IAppHandler
    {
        public async Task<bool> LaunchApp(string packageName, string storeName)
        {
            await Launcher.OpenAsync(new Uri(storeName));
            return false;
        }
    }

    public class DesktopClearCookies : IClearCookiesInterface
    {
        public void ClearAllCookies() => Requests.Add("clear cookies");
    }
}

namespace lk.Phone
{
    public partial class PhoneHost
    {
        /// <summary>What the splash and MainActivity do: registers the services, starts the silent sign-in, creates lk's App.</summary>
        private static partial Xamarin.Forms.Application Launch()
        {
            Xamarin.Forms.DependencyService.Register<ISaveFile, DesktopSaveFile>();
            Xamarin.Forms.DependencyService.Register<IAppHandler, DesktopAppHandler>();
            Xamarin.Forms.DependencyService.Register<IClearCookiesInterface, DesktopClearCookies>();
            lk.Core.Helper.StartAuth();
            return new lk.App();
        }
    }
}
