using System;

namespace lk.Models
{
    /// <summary>
    /// This is one news item shown in the feed.
    /// </summary>
    public class InfoNew
    {
        /// <summary>
        /// ИД новости
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Текст полностью
        /// </summary>
        public string NewsText { get; set; }
        /// <summary>
        /// Ссылка на новость на сайте
        /// </summary>
        public string NewsUrl { get; set; }
        /// <summary>
        /// Дата публикации
        /// </summary>
        public DateTime? NewsDate { get; set; }
        /// <summary>
        /// Текст предварительный (кратко)
        /// </summary>
        public string NewsTextPre { get; set; }
    }
}
