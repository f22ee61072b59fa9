/*
 * Downloads one absence file by its id, saves it under the temporary folder and hands it to the
 * platform's file viewer, then closes the page. The page starts the download on its first
 * appearance, and the stored path keeps a later appearance from downloading again. The spinner is
 * hidden and the page popped after either a successful open or an error.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace lk.Pages.Employer
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AbsenceFilePage : ContentPage
  {
    /// <summary>
    /// Id passed to the web service to fetch the file.
    /// </summary>
    private long fileId_;
    /// <summary>
    /// Stays null until the file has been saved, so OnAppearing downloads only while it is null.
    /// </summary>
    private string filePath_;

    public AbsenceFilePage (Int64 fileId)
    {
      InitializeComponent ();
      
      fileId_ = fileId;
      filePath_ = null;
    }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(filePath_ == null)
            {
                DownloadFile();
            }
        }

        /// <summary>
        /// async void, so exceptions reach only the catch below. If the service returns null,
        /// nothing is saved and the page simply pops.
        /// </summary>
        async void DownloadFile()
        {
            try
            {
                indWait.IsVisible = true;

                var file = await lk.Employer.WebService.GetAbsenceFile(fileId_);

                if (file != null)
                {
                    var tempPath = Path.GetTempPath();
                    var docPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                    var ext = file.Ext == null ? "" : file.Ext;

                    // Falls back to the MyDocuments folder only when the temporary path is null.
                    tempPath = tempPath == null ? docPath : tempPath;

                    // Name and Ext are joined, so "report" with ".pdf" gives "report.pdf", and a
                    // null Ext gives just "report". GetFileName strips directory parts, so
                    // "../x.pdf" becomes "x.pdf".
                    string fileName = Path.GetFileName(file.Name + ext);
                    string filePath = Path.Combine(tempPath, fileName);

                    string baseDir = Path.GetFullPath(tempPath);
                    // The trailing separator makes the prefix check match only whole folder names,
                    // so a sibling folder whose name merely starts the same way fails.
                    if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        baseDir += Path.DirectorySeparatorChar;
                    }

                    // Rejects empty or dot names, and any path that resolves outside the chosen
                    // folder.
                    if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == ".."
                        || !Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.Ordinal))
                    {
                        throw new IOException("Недопустимое имя файла");
                    }

                    File.WriteAllBytes(filePath, file.FileStream);

                    filePath_ = filePath;

                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(filePath_),
                    });
                }
            }
            catch (Exception error)
            {
                await DisplayAlert("Ошибка", $"{error.Message}", "OK");
            }

            indWait.IsVisible = false;
            await Navigation.PopAsync();
        }
  }
}
