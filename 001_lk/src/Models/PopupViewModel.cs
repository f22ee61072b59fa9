namespace lk.Models
{
    /// <summary>
    /// Вид модели для вывода into popup
    /// </summary>
    public class PopupViewModel
    {
        /// <summary>
        /// Имя-фамилия
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Номер телефона
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// Эл. почта
        /// </summary>
        public string Email { get; set; }
    }
}
