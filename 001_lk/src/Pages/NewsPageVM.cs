/*
 * View model for a news page that exposes a collection of InfoNew items and busy, visible and
 * empty flags, each raising PropertyChanged only on a real change. The constructor starts Load
 * without awaiting it, so the bound collection fills later. Load shows blank placeholders, fetches
 * the news as JSON and replaces them in reversed order; failures are logged and the page is
 * popped.
 */
using lk.Core;
using lk.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages
{
	public class NewsPageVM : INotifyPropertyChanged
	{

		public event PropertyChangedEventHandler PropertyChanged;
		private ObservableCollection<InfoNew> _News;
		public ObservableCollection<InfoNew> News
		{
			get => _News;
			set
			{
				if (_News != value)
				{
					_News = value;
					OnPropertyChanged("News");
				}
			}
		}
		private bool _isEmpty;
		public bool isEmpty
		{
			get => _isEmpty;
			set
			{
				if (_isEmpty != value)
				{
					_isEmpty = value;
					OnPropertyChanged("isEmpty");
				}
			}
		}
		bool _IsBusy;
		public bool IsBusy
		{
			get { return _IsBusy; }
			set
			{
				if (_IsBusy != value)
				{
					_IsBusy = value;
					OnPropertyChanged("IsBusy");
				}
			}
		}
		bool _IsVisible;
		public bool IsVisible
		{
			get { return _IsVisible; }
			set
			{
				if (_IsVisible != value)
				{
					_IsVisible = value;
					OnPropertyChanged("IsVisible");
				}
			}
		}
		protected void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		/// <summary>
		/// Новости
		/// </summary>
		public NewsPageVM()
		{
			News = new ObservableCollection<InfoNew>();
			// Not awaited, so construction returns at Load's first await; request and parsing
			// errors are caught inside Load.
			Load();
		}

		/// <summary>
		/// Загрузка данных
		/// </summary>
		public async Task Load()
		{
			try
			{
				IsVisible = true;
				IsBusy = true;
				// Five empty items serve as placeholders while the request runs and are removed
				// only when data arrives.
				News.Add(new InfoNew());
				News.Add(new InfoNew());
				News.Add(new InfoNew());
				News.Add(new InfoNew());
				News.Add(new InfoNew());
				string result = await HttpHelper.Get(Glob.APP_PATH + $"/api/Content/GetInfoNews", 0d);
				List<InfoNew> info = JsonConvert.DeserializeObject<List<InfoNew>>(result);
				if (info != null && info.Count > 0)
				{
					// Reversed in place, so the last item returned by the server is shown first.
					info.Reverse();
					News.Clear();
					foreach (var i in info)
					{
						News.Add(i);
					}
				}
				else
				{
					// The placeholders are not cleared here; only the flags change.
					IsVisible = false;
					isEmpty = true;
				}
				IsBusy = false;
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex, new Dictionary<string, string>
				{
					{ "Page", "NewsPage" },
					{ "Method", "Load"}
				});
				// IsBusy stays true on this path; the alert is awaited before the page is popped.
				await Application.Current.MainPage.DisplayAlert("Ошибка", "Ошибка при загрузке данных", "Ок");
				await Application.Current.MainPage.Navigation.PopAsync();
			}
		}
	}
}
