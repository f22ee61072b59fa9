/*
 * Builds a quality-hotline feedback message from page input and posts it as JSON to the quality
 * API. The constructor starts loading the theme list into the picker in the background and creates
 * the FeedBackMessage that the event handlers fill in as the user picks a theme, toggles consent
 * and attaches up to two photos. Sending runs Validate first, copies the text fields into the
 * message, then calls Send, which closes the page if the server reply reports success. Errors are
 * shown to the user and reported to App Center Crashes with the page and method names.
 */
using lk.Core;
using lk.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lk.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QualityFeedBack : ContentPage {
		/// <summary>
		/// Holds the outgoing message for the page's lifetime: theme, consent and image bytes are
		/// set by their handlers as they change, and the text fields are copied in only after
		/// validation passes.
		/// </summary>
		FeedBackMessage FBM;
		/// <summary>
		/// Guard flag for Send so that a second call made while a post is in flight does nothing.
		/// </summary>
		bool isSending;

		public QualityFeedBack() {
			InitializeComponent();

			Core.Helper.AnalyticsAdd("Просмотр Раздела Качество - Обращение на горячую линию");
			// The task is discarded, so the page shows at once and the picker items appear when
			// the GET finishes.
			_ = GetAndSetPickerItems();
			FBM = new FeedBackMessage();
		}

		private void ThemePicker_SelectedIndexChanged(object sender, EventArgs e) {
			// Setting SelectedIndex back to -1 below raises this event again, and this check makes
			// that second call do nothing. The reset also lets the same theme be picked again,
			// while the label keeps the visible choice.
			if ((sender as Xamarin.Forms.Picker).SelectedIndex != -1) {
				var selectedTheme = (sender as Xamarin.Forms.Picker).SelectedItem.ToString();
				ThemeLabel.Text = selectedTheme;
				ThemeLabel.TextColor = Xamarin.Forms.Color.FromHex("#00487c");
				(sender as Xamarin.Forms.Picker).SelectedIndex = -1;
				FBM.Theme = selectedTheme;
			}
		}

		private void AcceptCheckbox_CheckedChanged(object sender, CheckedChangedEventArgs e) {
			// Checking consent collapses and dims the workplace expander; unchecking opens it
			// again.
			if (e.Value) {
				AcceptFrame.Opacity = 1;
				MyExpander.IsExpanded = false;
				MyExpanderFrame.Opacity = 0.3;
			} else {
				MyExpanderFrame.Opacity = 1;
				MyExpander.IsExpanded = true;
			}

			FBM.Accept = e.Value;
		}

		private async void ClipTapGestureRecognizer_Tapped(object sender, EventArgs e) {
			// Two photo slots: the action is allowed while either is empty, and otherwise the
			// limit alert is shown.
			if (FBM.Image1 == null || FBM.Image2 == null) {
				try {
					await CrossMedia.Current.Initialize();
					if (CrossMedia.Current.IsPickPhotoSupported) {
						// The camera is offered beside the gallery.
						string source = await DisplayActionSheet("Прикрепить фото", "Отмена", null, "Галерея", "Камера");
						// Cancelling or dismissing the action sheet gives neither option string,
						// so file is null and nothing is attached. Camera shots are taken small;
						// gallery picks are full size at quality 80.
						MediaFile file = source == "Камера" ? await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions {
							Directory = "Sample",
							Name = "test.jpg",
							PhotoSize = PhotoSize.Small
						}) : source == "Галерея" ? await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions {
							PhotoSize = PhotoSize.Full,
							CompressionQuality = 80
						}) : null;

						if (file != null) {
							// Slot 1 fills first. If slot 1 was deleted while slot 2 still holds a
							// photo, the next photo goes back into slot 1.
							if (FBM.Image1 == null) {
								FBM.Image1 = File.ReadAllBytes(file.Path);
								Photo1.Source = file.Path;
								Photo1Delete.IsVisible = true;
							} else {
								FBM.Image2 = File.ReadAllBytes(file.Path);
								Photo2.Source = file.Path;
								Photo2Delete.IsVisible = true;
							}

							PhotosFrame.IsVisible = true;
						}
					} else {
						await DisplayAlert("Ошибка", "Внутренняя ошибка приложения. Пожалуйста, обратитесь в тех. поддержку", "Ок");
					}
				} catch (MediaPermissionException) {
					//Permission Denied
				} catch (Exception ex) {
					await DisplayAlert("Ошибка", "Внутренняя ошибка приложения. Пожалуйста, обратитесь в тех. поддержку", "Ок");
					Dictionary<string, string> attributes = new Dictionary<string, string> { { "Page", "QualityFeedBack" }, { "Method", "ClipTapGestureRecognizer_Tapped" } };
					Crashes.TrackError(ex, attributes);
				}
			} else {
				await DisplayAlert("Ограничение", "Превышен максимальный лимит прикрепляемых файлов", "Ок");
			}
		}

		private void Photo1DeleteTapGestureRecognizer_Tapped(object sender, EventArgs e) {
			try {
				FBM.Image1 = null;
				Photo1.Source = null;
				Photo1Delete.IsVisible = false;

				// The shared photo frame is hidden only when both slots are empty.
				if (FBM.Image2 == null) {
					PhotosFrame.IsVisible = false;
				}
			} catch (Exception ex) {
				Dictionary<string, string> attributes = new Dictionary<string, string> { { "Page", "QualityFeedBack" }, { "Method", "Photo1DeleteTapGestureRecognizer_Tapped" } };
				Crashes.TrackError(ex, attributes);
			}
		}

		private void Photo2DeleteTapGestureRecognizer_Tapped(object sender, EventArgs e) {
			try {
				FBM.Image2 = null;
				Photo2.Source = null;
				Photo2Delete.IsVisible = false;

				// Mirrors the slot 1 delete: hide the frame only if the other slot is empty too.
				if (FBM.Image1 == null) {
					PhotosFrame.IsVisible = false;
				}
			} catch (Exception ex) {
				Dictionary<string, string> attributes = new Dictionary<string, string> { { "Page", "QualityFeedBack" }, { "Method", "Photo2DeleteTapGestureRecognizer_Tapped" } };
				Crashes.TrackError(ex, attributes);
			}
		}

		async Task Send() {
			try {
				if (!isSending) {
					isSending = true;

					var post = JsonConvert.SerializeObject(FBM);
					string res = await HttpHelper.Post(Glob.APP_PATH + "/api/Quality/Send", post);
					await DisplayAlert("", res, "Ок");

					// Success is detected only by the reply text containing this word in any case;
					// any other reply is shown and the page stays open.
					if (res.ToLower().Contains("успешно")) {
						await Navigation.PopAsync();
					}
				}
			} catch (Exception ex) {
				await DisplayAlert("Ошибка", "Ошибка сервера. Пожалуйста, обратитесь в тех. поддержку", "Ок");
				Dictionary<string, string> attributes = new Dictionary<string, string> { { "Page", "QualityFeedBack" }, { "Method", "Send" } };
				Crashes.TrackError(ex, attributes);
			} finally {
				// Runs on every exit path, including the path where the guard skipped the post.
				isSending = false;
			}
		}

		async Task<bool> Validate() {
			// A chosen theme is detected by the label no longer holding this literal, because the
			// picker itself is reset after each pick.
			if (ThemeLabel.Text != "Тема обращения*") {
				if (Message.Text != null) {
					// Passes if consent is checked, or if both Works and Department are non-empty;
					// Sector and Brigade are optional.
					if (AcceptCheckbox.IsChecked || ((Works.Text == null ? 0 : Works.Text.Length) != 0 && (Department.Text == null ? 0 : Department.Text.Length) != 0)) {
						return true;
					} else {
						await DisplayAlert("Данные отсутствуют", "Пожалуйста, подтвердите согласие обработки ваших данных, либо укажите Ваше место работы (обязательные поля для заполнения выделены \"*\").", "Ок");
						return false;
					}
				} else {
					await DisplayAlert("Данные отсутствуют", "Пожалуйста, опишите суть обращения", "Ок");
					return false;
				}
			} else {
				await DisplayAlert("Данные отсутствуют", "Пожалуйста, выберите тему обращения", "Ок");
				return false;
			}
		}

		async void SendButton_Clicked(object sender, EventArgs e) {
			try {
				// Blocking is called with false here and with true in finally, so the second call
				// also runs when validation or sending throws.
				Core.Helper.Blocking(sender, false);

				if (await Validate()) {
					FBM.Text = Message.Text;
					FBM.Works = Works.Text;
					FBM.Department = Department.Text;
					FBM.Sector = Sector.Text;
					FBM.Brigade = Brigade.Text;
					await Send();
				}
			} catch (Exception ex) {
				Dictionary<string, string> attributes = new Dictionary<string, string> { { "Page", "QualityFeedBack" }, { "Method", "SendButton_Clicked" } };
				Crashes.TrackError(ex, attributes);
			} finally {
				Core.Helper.Blocking(sender, true);
			}
		}

		async void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
			await DisplayAlert("Информация", "Давая согласие на обработку персональных данных, вы предоставляете возможность для обратной связи с вами через ваш почтовый ящик. Либо вы выбираете анонимность, указав только ваше место работы.", "Ок");
		}

		private async Task GetAndSetPickerItems() {
			try {
				// Only the first array of the response is used, and each of its strings becomes
				// one theme item.
				string[][] Response = JsonConvert.DeserializeObject<string[][]>(await HttpHelper.Get(Glob.APP_PATH + "/api/Quality/GetData"));
				if (Response != null) {
					foreach (var item in Response[0]) {
						ThemePicker.Items.Add(item);
					}
				} else {
					await DisplayAlert("Ошибка", "Ошибка сервера. Пожалуйста, обратитесь в тех. поддержку", "Ок");
				}
			} catch (Exception ex) {
				await DisplayAlert("Ошибка", "Ошибка приложения. Пожалуйста, обратитесь в тех. поддержку", "Ок");
				Dictionary<string, string> attributes = new Dictionary<string, string> { { "Page", "QualityFeedBack" }, { "Method", "GetAndSetPickerItems" } };
				Crashes.TrackError(ex, attributes);
			}
		}

		private void WorkFrame_Tapped(object sender, EventArgs e) {
			// The workplace fields are revealed only while consent is unchecked.
			if (!AcceptCheckbox.IsChecked) {
				WorksFrame.IsVisible = true;
				DepartmentFrame.IsVisible = true;
				SectorFrame.IsVisible = true;
				BrigadeFrame.IsVisible = true;
			}
		}

		private void WorkPlaces_Completed(object sender, EventArgs e) {
			// Sums the lengths of the four workplace fields, counting null as 0. For example,
			// Works "A" with the rest null gives 1, which unchecks consent.
			int length = ((Works.Text == null ? 0 : Works.Text.Length) + (Department.Text == null ? 0 : Department.Text.Length) + (Sector.Text == null ? 0 : Sector.Text.Length) + (Brigade.Text == null ? 0 : Brigade.Text.Length));

			// Any workplace text switches the form to the anonymous path by clearing consent and
			// dimming its frame.
			if (length > 0) {
				AcceptCheckbox.IsChecked = false;
				AcceptFrame.Opacity = 0.3;
			} else {
				AcceptFrame.Opacity = 1;
			}
		}
	}
}
