namespace lk.Models
{
    /// <summary>
    /// Модель представляет запись об отпуске
    /// </summary>
    public class VacationListModel
    {
        public string CanBeUsedFromDate { get; set; } //ДАТА_НАЧАЛА_ОТПУСКА
        public string CanBeUsedForDate { get; set; } //ДАТА_ОКОНЧАНИЯ_ОТПУСКА
        public string StartUsing { get; set; } //ДАТА_НАЧАЛА
        public string EndUsing { get; set; } //ДАТА_КОНЕЦ
        public string LimitsCount { get; set; } //КОЛИЧЕСТВО_ДНЕЙ_ОТПУСКА_ВСЕГО
        /// <summary>
        /// Using plus LimitsRemain should give LimitsCount. For example, 14 used plus 14 remaining
        /// makes 28, but this is not enforced here.
        /// </summary>
        public string Using { get; set; } //ИСПОЛЬЗОВАНО_ДНЕЙ
        public string LimitsRemain { get; set; } //ДНЕЙ_ОСТАЛОСЬ_ОТГУЛЯТЬ
        /// <summary>
        /// The colour is text, so the expected format depends on the view that reads it.
        /// </summary>
        public string Color { get; set; } //цвет
    }
}
