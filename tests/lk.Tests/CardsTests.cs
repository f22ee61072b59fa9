using lk.Models;
using Newtonsoft.Json;
using Xunit;

namespace lk.Tests
{
    public class CardsTests
    {
        [Fact]
        public void StoredCardKeepsItsFieldsThroughJson()
        {
            var card = new MainViewModel { Id = 7, Title = "Новости", Icon = "news.png", Text = "Новости компании" };
            var back = JsonConvert.DeserializeObject<MainViewModel[]>(JsonConvert.SerializeObject(new[] { card }))[0];
            Assert.Equal((7, "Новости", "news.png"), (back.Id, back.Title, back.Icon));
            Assert.Same(back.card.Title, back.Title);
        }
    }
}
