using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lk.Models;
using lk.Pages;
using lk.Pages.Employer;
using lk.Pages.Mission;
using lk.Pages.Personal;
using lk.Pages.Quality;
using lk.Pages.Taxi;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace lk.Core
{
    public static partial class Glob
    {
        /// <summary>
        /// Writes the cards of the main screen and of the "Персонал" screen to Preferences
        /// (ActiveMainCards, NonActiveMainCards, ActivePersonalCards, NonActivePersonalCards), at
        /// once: the main page reads them as soon as it is built. reset writes the default layout;
        /// otherwise the user's choice of shown and hidden cards is kept, the definitions are
        /// refreshed and new cards are shown.
        /// </summary>
        public static Task LoadCards(bool reset)
        {
            SaveCards("ActiveMainCards", "NonActiveMainCards", MainCards(), reset);
            SaveCards("ActivePersonalCards", "NonActivePersonalCards", PersonalCards(), reset);
            return Task.CompletedTask;
        }

        static partial void OnChiefStatusChanged()
        {
            LoadCards(false);
        }

        static List<MainViewModel> MainCards()
        {
            return new List<MainViewModel>
            {
                NewCard(1, "Персонал", "newpersn.png", "Заказ справок, просмотр расчетных листов и баланса транспортной карты", typeof(PersonalPage)),
                NewCard(2, "Командировки", "newcomn.png", "Просмотр текущих заявок и создание новых", typeof(MissMainPage)),
                NewCard(3, "Электронный работодатель", "employer.png", "Запросы на согласование и поданные Вами", typeof(EmployerPage)),
                NewCard(4, "Новости", "news.png", "Новости компании", typeof(NewsPage)),
                NewCard(5, "Качество", "quality.png", "Новости, горячая линия и полезная документация", typeof(QualityPage)),
                NewCard(6, "Вакансии", "vacancy.png", "Открытые вакансии компании", typeof(NewVacmainPage)),
                NewCard(7, "Программа лояльности", "loyalty.png", "Скидки и предложения партнеров", typeof(NewLoyaltyPage)),
                NewCard(8, "Заказ такси", "taxi.png", "Корпоративное такси", typeof(TaxiOrderPage)),
                NewCard(9, "Обратная связь", "feedback.png", "Проблемы и предложения по работе приложения", typeof(FeedbackPage)),
            };
        }

        static List<MainViewModel> PersonalCards()
        {
            var cards = new List<MainViewModel>
            {
                NewCard(10, "Заказ справок", "newpersn.png", "Заказ справок по кадровому администрированию и оплате труда", typeof(ReferencePage)),
                NewCard(11, "Ваши заказы", "newpersn.png", "Активные заказы на справки, отмена заказов", typeof(ActRefPage)),
                NewCard(12, "Просмотр справок", "newpersn.png", "Расчетные листы и справка 2-НДФЛ", typeof(SeeDocPage)),
                NewCard(13, "Транспортная карта", "newpersn.png", "Баланс транспортной карты", typeof(TransportCardPage)),
                NewCard(14, "Опросы", "newpersn.png", "Опросы для сотрудников", typeof(SurveyPage)),
                NewCard(15, "Адаптация", "newpersn.png", "Адаптация новых сотрудников", typeof(AdaptationPage)),
                NewCard(16, "Портал РОСТа", "globegrid.png", "Обучение на портале РОСТа", typeof(TransferEvvilinPortalPage)),
            };
            // Only a signed-in manager gets the cabinet (sign-out reloads the cards after IsAut is cleared).
            if (IsAut && ChiefStatus == "True")
                cards.Add(NewCard(17, "Кабинет руководителя", "newpersn.png", "Расчетные листы, явки и лимиты отпусков сотрудников", typeof(ChiefCabPage)));
            return cards;
        }

        static MainViewModel NewCard(int id, string title, string icon, string text, System.Type page)
        {
            return new MainViewModel { Id = id, Title = title, Icon = icon, Text = text, OpnPage = page };
        }

        /// <summary>
        /// Keeps the stored split by Id (cards no longer defined drop out, new ones are shown)
        /// unless reset or nothing is stored yet.
        /// </summary>
        static void SaveCards(string activeKey, string nonActiveKey, List<MainViewModel> cards, bool reset)
        {
            var active = cards;
            var nonActive = new List<MainViewModel>();
            string storedActive = Preferences.Get(activeKey, null);
            if (!reset && storedActive != null)
            {
                var byId = cards.ToDictionary(x => x.Id);
                active = Stored(storedActive, byId);
                nonActive = Stored(Preferences.Get(nonActiveKey, "[]"), byId).Except(active).ToList();
                active.AddRange(cards.Except(active).Except(nonActive));
            }
            Preferences.Set(activeKey, JsonConvert.SerializeObject(active));
            Preferences.Set(nonActiveKey, JsonConvert.SerializeObject(nonActive));
        }

        static List<MainViewModel> Stored(string json, Dictionary<int, MainViewModel> byId)
        {
            return JsonConvert.DeserializeObject<List<MainViewModel>>(json)
                .Where(x => byId.ContainsKey(x.Id)).Select(x => byId[x.Id]).Distinct().ToList();
        }
    }
}
