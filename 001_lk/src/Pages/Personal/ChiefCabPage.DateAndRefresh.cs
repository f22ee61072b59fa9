/*
 * Reloads a supervisor's summary figures for the chosen date, either when a new date is picked or
 * when refresh is tapped, and shows or hides an extra section. Both loaders call the same endpoint
 * with the date as yyyy-MM-dd and accept only a non-empty list. On success they keep the raw
 * answer in Glob.chiefCabModelsOriginalResp and _resp and the parsed list in
 * chiefCabModelsOriginal. The page then copies ssch, appearances and notAppearances from the
 * list's first item and calls ContextBind. While a load runs, an activity indicator replaces the
 * info layout and _isRefresh is set.
 */
using lk.Core;
using lk.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages.Personal
{
	public partial class ChiefCabPage : ContentPage
	{
        /// <summary>
        /// This handler sets _isRefresh but never checks it, so it still runs during a refresh; the
        /// flag only makes refresh taps do nothing until this load ends.
        /// </summary>
        private async void Datep_DateSelected(object sender, DateChangedEventArgs e)
        {
            _isRefresh = true;
            datep.HorizontalOptions = LayoutOptions.StartAndExpand;
            datep.HorizontalOptions = LayoutOptions.EndAndExpand;

            ActIndBottom.IsVisible = true;
            informStackLayout.IsVisible = false;
            await Task.Run(async () =>
            {
                try
                {
                    // A failed request or an answer that cannot be parsed throws and reaches the
                    // same catch as an empty list; a null parse result throws at Count.
                    string resp = await HttpHelper.Get(Core.Glob.APP_PATH + "/api/Content/GetInfoForChief?date=" + datep.Date.ToString("yyyy-MM-dd"), 0.0);
                    // An empty list holds no figures for the date, so it fails here as no answer
                    // does, before it replaces the figures shown.
                    var models = JsonConvert.DeserializeObject<ObservableCollection<ChiefCabModel>>(resp);
                    if (models.Count == 0)
                        throw new ArgumentOutOfRangeException(nameof(resp));
                    // chiefCabModelsOriginal is replaced last, so it changes only after the list
                    // has passed the count check.
                    Glob.chiefCabModelsOriginalResp = (string)resp.Clone();
                    _resp = (string)resp.Clone();
                    chiefCabModelsOriginal = models;
                }catch(Exception)
                {
                    // This catch runs inside Task.Run, so the picker change and the alert are sent
                    // to the main thread.
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        // The picker goes back, without a new load, to the date whose figures stay.
                        datep.DateSelected -= Datep_DateSelected;
                        datep.Date = e.OldDate;
                        // Re-attaching the handler makes later picks by the user load again.
                        datep.DateSelected += Datep_DateSelected;
                        return DisplayAlert("Ошибка", "Не удалось получить данные попробуйте позднее.", "ОK");
                    });
                }
            });
            // If the request failed, this reads the figures chiefCabModelsOriginal already held.
            ssch = chiefCabModelsOriginal[0].ssch;
            appearances = chiefCabModelsOriginal[0].appearances;
            notAppearances = chiefCabModelsOriginal[0].notAppearances;
            // Only the date path refreshes the name label from Glob.FIO.
            fio.Text = Glob.FIO;
            ContextBind();
            ActIndBottom.IsVisible = false;
            informStackLayout.IsVisible = true;
            _isRefresh = false;
        }

        /// <summary>
        /// Hides or shows hiderStackLayout. The arrow points down while the section is hidden and
        /// up while it is shown.
        /// </summary>
        void SpoilButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (hiderStackLayout.IsVisible)
            {
                hiderStackLayout.IsVisible = false;
                SpoilButton.Source = "arrowdown.png";
            }
            else
            {
                hiderStackLayout.IsVisible = true;
                SpoilButton.Source = "arrowup.png";
            }
        }

        private async void Refreshing_Clicked(object sender, EventArgs e)
        {
            // Ignores taps while a date load or another refresh is running.
            if(!_isRefresh)
            {
                _isRefresh = true;
                informStackLayout.IsVisible = false;
                ActIndBottom.IsVisible = true;
                string resp = "";
                try
                {
                    // The request is awaited here rather than inside Task.Run, so the catch can
                    // show its alert directly.
                    resp = await HttpHelper.Get(Core.Glob.APP_PATH + "/api/Content/GetInfoForChief?date=" + datep.Date.ToString("yyyy-MM-dd"), 0.0);
                    var models = JsonConvert.DeserializeObject<ObservableCollection<ChiefCabModel>>(resp);
                    if (models.Count == 0)
                        throw new ArgumentOutOfRangeException(nameof(resp));
                    Glob.chiefCabModelsOriginalResp = (string)resp.Clone();
                    _resp = (string)resp.Clone();
                    chiefCabModelsOriginal = models;
                }
                catch (Exception)
                {
                    // No answer, or an empty list: the figures already shown stay.
                    await DisplayAlert("Ошибка", "Не удалось получить данные попробуйте позднее.", "ОK");
                }

                // The figures are copied and bound on the main thread. Any error there is sent to
                // analytics with the page, method and message and shown in an app-wide alert, so
                // it does not escape.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        ssch = chiefCabModelsOriginal[0].ssch;
                        appearances = chiefCabModelsOriginal[0].appearances;
                        notAppearances = chiefCabModelsOriginal[0].notAppearances;
                        ContextBind();
                        ActIndBottom.IsVisible = false;
                        informStackLayout.IsVisible = true;
                    }
                    catch (Exception exc)
                    {
                        Helper.AnalyticsAdd("BeginInvokeOnMainThread", new Dictionary<string, string>()
                        {
                            { "DATETIME-USER",DateTime.Now.ToString() },
                            { "Page", "ChiefCabPage" },
                            { "Method", "Refreshing_Clicked" },
                            { "Exception", exc.Message },
                        });
                        Application.Current.MainPage.DisplayAlert("Ошибка", "Возникла непредвиденная ошибка, пожалуйста, обратитесь в тех. поддержку Quaderen Mobile", "Ок");
                    }
                });
                // Cleared as soon as the update is queued, before it has run on the main thread.
                _isRefresh = false;

            }
        }
    }
}
