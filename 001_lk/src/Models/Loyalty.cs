using System.Collections.Generic;

namespace lk.Models
{
    /// <summary>
    /// Модель №1 программы лояльности
    /// </summary>
    public class Loyalty
    {
        /// <summary>
        /// This value is used to look up pictures for the whole section, not for each company.
        /// </summary>
        public string CategoryImages { get; set; } // Категория для которой нужны картинки
        public string NameSection { get; set; } // Название раздела (например, отдых на курортах)
        public List<LoyaltyItem> Items { get; set; } // Список предоставляемых фирм
    }

    /// <summary>
    /// Модель №2 программы лояльности
    /// </summary>
    public class LoyaltyItem
    {
        public int id { get; set; }
        public string name { get; set; } // Название фирмы
        /// <summary>
        /// Discount is free text, for example "10%", and is not parsed into a number here.
        /// </summary>
        public string discount { get; set; } // Предоставляемая скидка
        public string address { get; set; } // Полный адрес фирмы
        public string site { get; set; } // Ссылка на сайт фирмы (если нет, то "null")
        public string phone { get; set; } // Телефон связи
        public string geoposition { get; set; } // Гиперссылка на Я.карты (если нет, то "null")
        // Полный адрес фирмы, при клике по которому, переводит в Карты
        public List<Geoposition> Geopositions = new List<Geoposition>();
        /// <summary>
        /// Keep this list aligned with Geopositions if an address and its map point are shown
        /// together.
        /// </summary>
        public List<string> Addresses = new List<string>();
        // Телефон фирмы, при клике по которому, переводит в рабочее приложение "Телефон"
        public List<string> Phones = new List<string>();
    }

    /// <summary>
    /// Моадель геопозиции
    /// </summary>
    public class Geoposition
    {
        /// <summary>
        /// These are plain doubles in degrees with no range check. Xamarin.Essentials maps expect
        /// latitude in -90..90 and longitude in -180..180.
        /// </summary>
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }
}
