/*
 * As a guest, checks that the main screen shows the title, the sign-in entry and the title of each
 * card saved in the ActiveMainCards preference.
 */
using System.Linq;
using lk.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xunit;

namespace lk.Tests
{
    [Collection("App")]
    public class MainScreenTests
    {
        private readonly AppFixture app;
        public MainScreenTests(AppFixture app) { this.app = app; }

        [Fact]
        public void GuestSeesTheTitleAndTheCards()
        {
            app.Home();
            if (Core.Glob.IsAut)
            {
                app.Phone.Do("tap userImage");
                app.Phone.Do("tap Выход");
            }
            var screen = app.Phone.WaitFor("Вход");
            Assert.Contains("Mobile", screen);
            Assert.Contains("Вход", screen);
            var cards = JsonConvert.DeserializeObject<MainViewModel[]>(Preferences.Get("ActiveMainCards", "[]"));
            Assert.NotEmpty(cards);
            Assert.All(cards, card => Assert.Contains(card.Title, screen));
        }
    }
}
