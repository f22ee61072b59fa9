/*
 * Loads a phone directory from the server into an observable list and opens popups listing an
 * entry's phone numbers or e-mail addresses. The constructor starts GetItems without awaiting it,
 * so the object is returned while the download runs. GetItems fetches through Getjson, appends
 * entries one at a time and then sets actIndVisible to false. PhonePopup and EmailPopup filter an
 * entry's PopupViewModels and push a PhonePopupView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using lk.Core;
using lk.View;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace lk.Models
{
  public class PhonePageViewModel : INotifyPropertyChanged
  {
    public Command<PhoneCall> PhonePopup { get; }
    public Command<PhoneCall> EmailPopup { get; }
    bool _actIndVisible = true;
    public PhonePageViewModel()
    {
      // The field initializer already holds true, so this assignment raises no event;
      // actIndVisible reads true from the start.
      actIndVisible = true;
     // DataList must exist before GetItems runs, because GetItems appends to it once the download
     // returns.
     DataList = new ObservableCollection<PhoneData>();
      GetItems();
       PhonePopup = new Command<PhoneCall>(OnPhonePopup);
       EmailPopup = new Command<PhoneCall>(OnEmailPopup);
      
    }
   
    /// <summary>
    /// Copies only contacts with a non-null Email, carrying Name and Email. An entry with none
    /// still opens the popup, just with an empty list.
    /// </summary>
    public async void OnEmailPopup(PhoneCall entry)
    {      
      List<PopupViewModel> list = new List<PopupViewModel>();
      foreach(var item in entry.PopupViewModels)
      {
        if (item.Email != null)
        {
          list.Add(new PopupViewModel() { Name = item.Name, Email = item.Email });
        }
      }
      await Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(new PhonePopupView(list));
    }
   
    /// <summary>
    /// Same as OnEmailPopup, but keeps contacts whose Phone is non-null.
    /// </summary>
    public async void OnPhonePopup(PhoneCall entry)
    {
      List<PopupViewModel> list = new List<PopupViewModel>();
      foreach (var item in entry.PopupViewModels)
      {
        if (item.Phone != null)
        {
          list.Add(new PopupViewModel() { Name = item.Name, Phone = item.Phone });
        }
      }
      await Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(new PhonePopupView(list));
    }
    public ObservableCollection<PhoneData> DataList { get; set; }
    

    public async Task GetItems()
    {
      
        try
        {
          var list = await Getjson();


          // When Getjson returns null, this foreach throws and the empty catch swallows it, so the
          // list stays empty and actIndVisible is still set false below.
          foreach (var data in list)
          {
            this.DataList.Add(data);
            // Waits 20 ms between additions, so the list fills gradually; 50 entries take about
            // one second.
            await Task.Delay(20);
          }
        }
        catch (Exception ex)
        {

        }

      actIndVisible = false;
    }
    
    /// <summary>
    /// Any failure in the request or in deserializing returns null instead of throwing.
    /// </summary>
    public async Task<List<PhoneData>> Getjson()
    {
      try
      {
        string response = await HttpHelper.Get(Glob.APP_PATH + "/api/Content/GetPhones");
      return JsonConvert.DeserializeObject<List<PhoneData>>(response);
      }
      catch (Exception ex)
      {
        return null;
      }
    }

    public bool actIndVisible
    { 
      get => _actIndVisible;
        set
      {
        if (_actIndVisible != value)
        {  
          _actIndVisible = value;
          OnPropertyChanged("actIndVisible");
          
        }
      }
            
    }

    

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }
  }
}
