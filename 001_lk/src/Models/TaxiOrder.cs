using System;

namespace lk.Models
{
    /// <summary>
    /// This is the taxi request body. Its public fields serialize but are not bindable.
    /// </summary>
    public class TaxiOrder
    {
        public string FROM;         // Откуда
        public string TO;         // Куда
        public string COMMENT;         // Коментарий
        public string PHONE;         // Телефон
        public string FIO;         // ФИО
        /// <summary>
        /// Not nullable, so unset means DateTime.MinValue. Its Kind decides how the time is read.
        /// </summary>
        public DateTime DATETIME;     // Время подачи
    }
}
