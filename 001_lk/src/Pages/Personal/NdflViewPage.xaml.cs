/*
 * Shows a yearly tax statement in a web view: it fetches the data for the given date, decrypts it
 * and fills an embedded HTML template. The constructor builds the page and starts Load. Load does
 * the request, the decryption and the template filling on a background task. It then switches to
 * the main thread to set the web view source and hide the activity indicator. A null result or a
 * faulted task ends in ExceptionMessage, which logs the date, alerts the user and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NdflViewPage : ContentPage
    {
        public NdflViewPage(string year)
        {
            InitializeComponent();
            // Load returns once the background task is queued, and the web view is filled later.
            Load(year);
        }

        void Load(string date)
        {
            try
            {
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // The response body is a JSON string holding Base64 text, which is unwrapped
                    // and decoded into the encrypted bytes.
                    var byteResponce = Convert.FromBase64String(JsonConvert.DeserializeObject < string >
                        (await HttpHelper.Get(Glob.APP_PATH + "/api/Personal/GetNdfl?date=" + date, 0d)));

                    var pass = Glob.Pass;
                    var solt = Convert.FromBase64String(CryptoHelper.sao);
                    // Glob.Pass and the salt decoded from CryptoHelper.sao are used to decrypt the
                    // bytes into the JSON for an Ndfl object. A failure in any of these steps
                    // faults the task and is handled by the ContinueWith below.
                    var ndfl = JsonConvert.DeserializeObject<Ndfl>(CryptoHelper.DecryptAes(byteResponce, pass, solt));

                    // A JSON null deserializes to a null object, which is reported the same way as
                    // a failed request.
                    if (ndfl != null)
                    {
                        HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                        string html = Helper.GetFile("lk.Text.ndfl.html");

                        //Для каждого свойства
                        foreach (FieldInfo field in typeof(Ndfl).GetRuntimeFields())
                        {
                            // Each field of Ndfl, public or not, replaces its {FieldName}
                            // placeholder. If the field holds null, ToString throws, the catch
                            // swallows it and the placeholder becomes empty.
                            string value = "";
                            try
                            {
                                value = field.GetValue(ndfl).ToString();
                            }
                            catch { }

                            html = html.Replace("{" + field.Name + "}", value);
                        }

                        //Списки данных (НДФЛ по операциям)
                        int count = 0;
                        // Rows 1 to 23 of ten lists fill placeholders such as {iOM} and {iOKD1},
                        // and count is always i - 1. With three OMD_21 entries, {1OM}..{3OM} get
                        // entries 0..2 and {4OM}..{23OM} are blanked.
                        for (int i = 1; i <= 23; i++)
                        {
                            // If a list is null, reading its Count throws, so the rest of this
                            // row's replacements are skipped and those placeholders stay in the
                            // HTML.
                            try
                            {
                                html = count < ndfl.OMD_21.Count ? html.Replace("{" + i + "OM}", ndfl.OMD_21[count]) : html.Replace("{" + i + "OM}", "");
                                html = count < ndfl.OMD_22.Count ? html.Replace("{" + i + "OM2}", ndfl.OMD_22[count]) : html.Replace("{" + i + "OM2}", "");

                                html = count < ndfl.OKD_21.Count ? html.Replace("{" + i + "OKD1}", ndfl.OKD_21[count]) : html.Replace("{" + i + "OKD1}", "");
                                html = count < ndfl.OKD_22.Count ? html.Replace("{" + i + "OKD2}", ndfl.OKD_22[count]) : html.Replace("{" + i + "OKD2}", "");

                                html = count < ndfl.OSD_21.Count ? html.Replace("{" + i + "OSD1}", ndfl.OSD_21[count]) : html.Replace("{" + i + "OSD1}", "");
                                html = count < ndfl.OSD_22.Count ? html.Replace("{" + i + "OSD2}", ndfl.OSD_22[count]) : html.Replace("{" + i + "OSD2}", "");

                                html = count < ndfl.OKV_21.Count ? html.Replace("{" + i + "OKV1}", ndfl.OKV_21[count]) : html.Replace("{" + i + "OKV1}", "");
                                html = count < ndfl.OKV_22.Count ? html.Replace("{" + i + "OKV2}", ndfl.OKV_22[count]) : html.Replace("{" + i + "OKV2}", "");

                                html = count < ndfl.OSV_21.Count ? html.Replace("{" + i + "OSV1}", ndfl.OSV_21[count]) : html.Replace("{" + i + "OSV1}", "");
                                html = count < ndfl.OSV_22.Count ? html.Replace("{" + i + "OSV2}", ndfl.OSV_22[count]) : html.Replace("{" + i + "OSV2}", "");
                            }
                            catch { }
                            count++;
                        }

                        htmlSource.Html = html;

                        // Setting the web view source and hiding the indicator touch UI controls,
                        // so they are posted to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                web.Source = htmlSource;
                                ActInd.IsVisible = false;
                                Helper.AnalyticsAdd("Просмотр 2ндфл", new Dictionary<string, string>
                                    {
                                        { "Успешно", date }
                                    });
                            }
                            catch (Exception e)
                            {
                                // Errors here are logged with the page and method names and shown
                                // as a generic alert, and unlike ExceptionMessage the page stays
                                // open.
                                Helper.AnalyticsAdd("BeginInvokeOnMainThread",
                                    new Dictionary<string, string>() {
                                    { "DATETIME-USER", DateTime.Now.ToString() },
                                    { "Page", "NdflView" },
                                    { "Method", "Load" },
                                    { "Exception", e.Message }
                                });
                                Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                            }
                        });
                    }
                    else
                        ExceptionMessage(date);
                }).ContinueWith(t =>
                {
                    // Exceptions thrown inside the background lambda surface only here. The outer
                    // catch sees only failures while starting the task.
                    if (t.IsFaulted)
                        ExceptionMessage(date);
                });
            }
            catch (Exception)
            {
                ExceptionMessage(date);
            }
        }

        /// <summary>
        /// This is called from a background thread, so the alert and navigation are posted to the
        /// main thread. The page is popped only after the alert's task completes.
        /// </summary>
        private void ExceptionMessage(string date)
        {
            Helper.AnalyticsAdd("Просмотр 2ндфл", new Dictionary<string, string>
            {
                { "Ошибка", date }
            });

            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Ошибка", "Не удалось получить данные попробуйте позднее.", "ОK");
                await Navigation.PopAsync();
            });
        }
    }
}
