using System;

namespace lk.Models
{
    /// <summary>
    /// This is an incoming push notification.
    /// </summary>
    public class PushIn
    {
        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Заголовок сообщения
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Дата сообщения
        /// </summary>
        public DateTime? Date { get; set; }
    }
}
