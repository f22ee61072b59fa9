// Stand-in for Xamarin.Essentials' platform part: the desktop "phone" lk runs on here. What the
// app asks of the outside (open a link, dial, share, copy, show a map) is recorded in Requests,
// and the phone stand-in prints it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>What the app asked the phone to do, in order (read by the phone stand-in and tests).</summary>
    public static class Requests
    {
        private static readonly List<string> all = new List<string>();
        public static IReadOnlyList<string> All { get { lock (all) return all.ToList(); } }
        public static Task Add(string what)
        {
            lock (all) all.Add(what);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class VersionTracking
    {
        /// <summary>The installed version: LK_APP_VERSION, else 1.0.0.</summary>
        public static string CurrentVersion => Environment.GetEnvironmentVariable("LK_APP_VERSION") is string v && v != "" ? v : "1.0.0";

        /// <summary>Records the current version among those seen on this phone.</summary>
        public static void Track()
        {
            var seen = Preferences.Get("VersionTracking.Versions", "");
            if (!seen.Split('|').Contains(CurrentVersion))
                Preferences.Set("VersionTracking.Versions", seen == "" ? CurrentVersion : seen + "|" + CurrentVersion);
        }
    }

    public static class MainThread
    {
        /// <summary>The host's main-thread queue; the phone stand-in sets it.</summary>
        public static Action<Action> Dispatcher { get; set; }
        public static void BeginInvokeOnMainThread(Action action)
        {
            // Without a Dispatcher this stub runs the action at once on the calling thread,
            // whereas Xamarin.Essentials queues work from other threads onto the UI thread.
            if (Dispatcher != null) Dispatcher(action); else action();
        }
    }

    public class AppAction
    {
        public AppAction(string id, string title, string subtitle = null, string icon = null)
        {
            Id = id; Title = title; Subtitle = subtitle; Icon = icon;
        }
        public string Id { get; }
        public string Title { get; }
        public string Subtitle { get; }
        public string Icon { get; }
    }

    public class AppActionEventArgs : EventArgs
    {
        public AppActionEventArgs(AppAction appAction) { AppAction = appAction; }
        public AppAction AppAction { get; }
    }

    public static class AppActions
    {
        public static event EventHandler<AppActionEventArgs> OnAppAction;
        /// <summary>The shortcuts the app registered.</summary>
        public static IReadOnlyList<AppAction> Registered { get; private set; } = new AppAction[0];
        public static Task SetAsync(params AppAction[] actions)
        {
            Registered = actions;
            return Task.CompletedTask;
        }
        /// <summary>The user picks a shortcut (the phone stand-in's command).</summary>
        public static void Fire(string id) =>
            OnAppAction?.Invoke(null, new AppActionEventArgs(Registered.FirstOrDefault(a => a.Id == id) ?? new AppAction(id, id)));
    }

    public struct DevicePlatform
    {
        private readonly string name;
        private DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public override string ToString() => name ?? "";
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Model is always "Desktop" and Platform always Unknown here, whereas Xamarin.Essentials
        /// reports the actual device.
        /// </summary>
        public static string Model => "Desktop";
        public static DevicePlatform Platform => DevicePlatform.Unknown;
        public static Version Version => Environment.OSVersion.Version;
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        /// <summary>
        /// Only records the uri; no browser opens and launchMode is ignored.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => Requests.Add("browser " + uri);
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => OpenAsync(uri.ToString(), launchMode);
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>
        /// Records the request instead of handing it to another app.
        /// </summary>
        public static Task OpenAsync(string uri) => Requests.Add("open " + uri);
        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
        public static Task OpenAsync(OpenFileRequest request) => Requests.Add("open file " + request.File.FullPath);
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// Records the number; no dialer opens.
        /// </summary>
        public static void Open(string number) => Requests.Add("dial " + number);
    }

    public static class Clipboard
    {
        public static string Text { get; private set; }
        public static Task SetTextAsync(string text)
        {
            Text = text;
            return Requests.Add("copy " + text);
        }
    }

    public class ShareTextRequest
    {
        public string Uri { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public static class Share
    {
        /// <summary>
        /// Records the Uri, or the Text when Uri is null; Title is ignored and no share sheet
        /// appears.
        /// </summary>
        public static Task RequestAsync(ShareTextRequest request) => Requests.Add("share " + (request.Uri ?? request.Text));
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        /// <summary>
        /// Records the coordinates and name; no maps app opens.
        /// </summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options) =>
            Requests.Add(FormattableString.Invariant($"map {location.Latitude} {location.Longitude} {options?.Name}"));
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }

        /// <summary>The desktop phone grants every permission.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { FileTypes = fileTypes; }
        public IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
    }

    public static class FilePicker
    {
        /// <summary>The file the user will pick next (set by the phone stand-in's command or a test); null cancels.</summary>
        public static string NextFile { get; set; }

        private static FileResult Take()
        {
            var path = NextFile;
            NextFile = null;
            return path == null ? null : new FileResult(path);
        }

        /// <summary>
        /// Shows no picker and ignores options; gives the path set in NextFile once and then clears
        /// it, so a second call without a new NextFile yields null.
        /// </summary>
        public static Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(Take());

        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            var file = Take();
            return Task.FromResult(file == null ? null : (IEnumerable<FileResult>)new[] { file });
        }
    }
}
