using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lk.Models
{
    /// <summary>
    /// Вид модели для отображения поп-апа
    /// </summary>
    public class PhonePopupViewModel
    {
        /// <summary>
        /// Коллекция всплывающих элементов (ФИО, почта и телефон)
        /// </summary>
        public List<PopupViewModel> infolist { get; set; } = new List<PopupViewModel>();
        /// <summary>
        /// Комманда использования почты
        /// </summary>
        public Command<PopupViewModel> SendEmail { get; }
        /// <summary>
        /// Комманда для использования телефона
        /// </summary>
        public Command<PopupViewModel> PhoneDial { get; }

        public PhonePopupViewModel(List<PopupViewModel> popupViewModels)
        {
            // This replaces the empty list from the initializer with the caller's instance, so
            // later changes by the caller appear here. Passing null leaves infolist null.
            infolist = popupViewModels;
            // The commands are created once in the constructor and have get-only access, so
            // bindings always see the same objects.
            SendEmail = new Command<PopupViewModel>(OnSendEmailAsync);
            PhoneDial = new Command<PopupViewModel>(OnPhoneDial);
        }
        /// <summary>
        /// Вызывает стандартное приложения для совершения звонка
        /// </summary>
        /// <param name="contact"></param>
        private void OnPhoneDial(PopupViewModel contact)
        {
            // The number is passed unchanged to Xamarin.Essentials. The command parameter must be
            // a PopupViewModel.
            PhoneDialer.Open(contact.Phone);
        }

        /// <summary>
        /// Отправляет почту
        /// </summary>
        /// <param name="contact"></param>
        private async void OnSendEmailAsync(PopupViewModel contact)
        {
            Device.OpenUri(new System.Uri($"mailto:{contact.Email}"));
        }
    }
}
