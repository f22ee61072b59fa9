extern alias server;
using System;
using System.IO;
using System.Linq;
using lk.Core;
using lk.Phone;
using server::lk.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace lk.Tests
{
    /// <summary>
    /// The server stand-in in-process on a free port with a fresh copy of the seed, and lk started on
    /// the phone stand-in against it with a temporary data folder. Shared by the "App" collection.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public WebApplication Server { get; }
        public Store Store => Server.Services.GetRequiredService<Store>();
        public PhoneHost Phone { get; } = new PhoneHost();
        /// <summary>The screen the app showed when it started.</summary>
        public string FirstScreen { get; }

        public AppFixture()
        {
            var dir = Directory.CreateTempSubdirectory("lk-tests-").FullName;
            var seed = Path.Combine(dir, "data.json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), seed);
            Server = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" }, seed);
            Server.StartAsync().GetAwaiter().GetResult();
            var address = Server.Urls.First();
            Environment.SetEnvironmentVariable("LK_HOME", Path.Combine(dir, "home"));
            Environment.SetEnvironmentVariable("LK_APP_PATH", address);
            Glob.APP_PATH = address;
            FirstScreen = Phone.Start();
        }

        /// <summary>Back to the main screen: popups closed, pages popped. Returns the screen.</summary>
        public string Home()
        {
            Phone.Main.Invoke(() =>
            {
                while (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync(false);
                Application.Current.MainPage.Navigation.PopToRootAsync(false);
                return 0;
            });
            return Phone.Screen();
        }

        public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
