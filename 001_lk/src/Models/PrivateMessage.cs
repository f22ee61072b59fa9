using System;

namespace lk.Models
{
    /// <summary>
    /// This is a personal message for one employee.
    /// </summary>
    public class PrivateMessage
    {
        /// <summary>
        /// Первичный ключ ифнормации
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Табельный номер пользователя
        /// </summary>
        public string IdUser { get; set; }
        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string MsText { get; set; }
        /// <summary>
        /// Данные о прочтении
        /// </summary>
        public DateTime MsDate { get; set; }
        /// <summary>
        /// Индикатор прочтение
        /// </summary>
        public bool IsRead { get; set; }
    }
}
