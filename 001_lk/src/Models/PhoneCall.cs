using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.Models
{
    /// <summary>
    /// This is one entry of the phone directory.
    /// </summary>
    public class PhoneCall
    {
        #region "Поля телефона"

        /// <summary>
        /// ФИО или подразделение
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Данные по имени, всплывающие на странице
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// Время работы
        /// </summary>
        public string WorkTime { get; set; }
        /// <summary>
        /// Поп-ап
        /// </summary>
        public List<PopupViewModel> PopupViewModels { get; set; }
        #endregion
    }
}
