using System.Collections.Generic;

namespace lk.Models
{
    /// <summary>
    /// This is one directory page with its entries.
    /// </summary>
    public class PhoneData
    {
        /// <summary>
        /// наименование страницы
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Данные страницы
        /// </summary>
        public List<PhoneCall> Data { get; set; }
    }
}
