namespace lk.Models
{
    /// <summary>
    /// This is a stored order line that belongs to one Order.
    /// </summary>
    public class OrderInfo
    {
        /// <summary>
        /// ИД записи
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// ИД главной записи
        /// </summary>
        public int IdOrder { get; set; }
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Количество
        /// </summary>
        public int OCount { get; set; }
        /// <summary>
        /// Дополнительно
        /// </summary>
        public string Dinfo { get; set; }
    }
}
