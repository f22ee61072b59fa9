using lk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace lk.Pages.Personal
{
    public partial class ChiefCabPage : ContentPage
    {
        /// <summary>
        /// Binds the page to the first record parsed from _resp; a failure shows the error and
        /// leaves the page, as a failed load does.
        /// </summary>
        private async void ChiefCabDeserialize()
        {
            try
            {
                chiefCabModels = JsonConvert.DeserializeObject<ObservableCollection<ChiefCabModel>>(_resp);
                // Throws on an empty array, and a null reply deserializes to null; both land in
                // the catch.
                BindingContext = chiefCabModels[0];
            }
            catch (Exception) { await Close("Не удалось получить данные попробуйте позднее."); }
        }
    }
}
