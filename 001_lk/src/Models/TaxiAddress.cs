namespace lk.Models
{
    /// <summary>
    /// This is a saved taxi address.
    /// </summary>
    public class TaxiAddress
    {
        /// <summary>
        /// ИД записи
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Адрес
        /// </summary>
        public string Address { get; set; }
    }
}
