using System;
using System.Collections.Generic;

namespace lk.Models
{
    /// <summary>
    /// This is a stored order with its item lines.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// ИД записи
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Табельный номер сотрудника
        /// </summary>
        public string IdUser { get; set; }
        /// <summary>
        /// Дата заявки
        /// </summary>
        public DateTime ODate { get; set; }
        /// <summary>
        /// Статус заявки
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Each OrderInfo links back through IdOrder, which should equal Id. Stays null until
        /// assigned.
        /// </summary>
        public List<OrderInfo> OrderInfoList { get; set; }
    }
}
