using System;

namespace lk.Models
{
    /// <summary>
    /// This is one survey in the list.
    /// </summary>
    public class SurveysListModel
    {
        /// <summary>
        /// Ссылка на анкету
        /// </summary>
        public string Link { get; set; }
        /// <summary>
        /// Название анкеты
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Not nullable, so a missing value becomes DateTime.MinValue.
        /// </summary>
        public DateTime DateActive { get; set; }

        public string Description { get; set; }
    }
}
