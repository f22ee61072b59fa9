/*
 * Describes one card by id, title, icon and text, plus the Type of the page that opens from it.
 */
using System;

namespace lk.Models
{
    public class Card
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Открываемая страница
        /// </summary>
        public Type OpnPage { get; set; }
    }
}
