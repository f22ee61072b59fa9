namespace lk.Models
{
    /// <summary>
    /// This is the item shape sent when creating an order. It has no ids, because those come from
    /// storage.
    /// </summary>
    public class OrderIn
    {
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
