/*
 * Popup that asks for the old password, a new password and a third value, then sends an encrypted
 * change request to the server. On confirm it checks that all three fields are filled and
 * serializes the two passwords as JSON. It encrypts that JSON with AES, using a key derived from
 * the third field and the bytes of CryptoHelper.sao, and posts the result. Whatever reply comes
 * back is shown in an alert. On a success reply it saves the new password and closes itself; the
 * cancel button just pops the popup.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using lk.Core;
using lk.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

namespace lk.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePassView
    {
        public ChangePassView()
        {
            InitializeComponent();
        }
        private async void Breakbtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Errors while closing are swallowed, so cancelling never shows an alert.
                await Navigation.PopPopupAsync();
            }
            catch (Exception) { }
        }
        private async void Compbtn_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(Oldpass.Text) && !string.IsNullOrEmpty(Newpass.Text) && !string.IsNullOrEmpty(Indpass.Text))
                {
                    string json = JsonConvert.SerializeObject(new ChangePass { OldPass = Oldpass.Text, NewPass = Newpass.Text });


                    string key = "R" + CryptoHelper.GetHash(Indpass.Text);
                    // If the hash were "ab+", the key would become "Rab " and then "Rab" after
                    // trimming.
                    key = key.Replace("+", " ").Trim();
                    byte[] sao = Convert.FromBase64String(CryptoHelper.sao);

                    string encrypted = Convert.ToBase64String(CryptoHelper.EncryptAes(json, key, sao));


                    // The base64 ciphertext is serialized again, so the request body is a quoted
                    // JSON string.
                    string res = await HttpHelper.Post(Glob.APP_PATH + "/api/Account/ChangePassword", JsonConvert.SerializeObject(encrypted));
                    await DisplayAlert("", res, "Ok");
                    // Success is detected only by this substring; any other reply leaves the popup
                    // open after the alert.
                    if (res.Contains("Пароль успешно изменен"))
                    {

                        try
                        {
                            await SecureStorage.SetAsync("AdPass", Newpass.Text);
                            await PopupNavigation.Instance.RemovePageAsync(this, true);
                        }
                        catch
                        {
                            // Reached when saving or closing throws; the popup then stays open.
                            // The password is never kept in plain Preferences; an old copy there
                            // is dropped.
                            Preferences.Remove("AdPass");
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Подсказка", "Необходимо заполнить все поля", "Ок");
                }
            }
            catch (Exception ex)
            {
                // Any failure, from encryption, decoding or the request, is shown by message and
                // leaves the popup open.
                await DisplayAlert("Ошибка", ex.Message, "Ok");
            }
        }
    }
}
