using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SecureDrive.Api.Interfaces;
using SecureDrive.BL.Interfaces;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;
using SecureDrive.Model.FileList;

namespace SecureDrive
{
    /// <summary>
    /// File detail page pushed by FileCellDelegate.OpenDetailPage: a PreviewDetail of the file and
    /// its actions, carried out by the handlers the file list already uses.
    /// </summary>
    public class DetailPage : ContentPage
    {
        /// <summary>
        /// True while a detail page is open, so the file list ignores taps; cleared by
        /// CloseDetailPage, by back navigation and at the end of a move.
        /// </summary>
        public static bool IsLocked = false;

        /// <summary>
        /// Full key of the file; MainActivity.SendMailActionSend attaches Download/(last segment).
        /// </summary>
        public string CompleteFileName { get; private set; }

        private File file;
        private IFileCellDelegate cellDelegate;
        private bool imBusy;

        public DetailPage(File item, IFileCellDelegate fileCellDelegate)
        {
            file = item;
            cellDelegate = fileCellDelegate;
            CompleteFileName = item.key;
            Title = item.fileName;

            var preview = new PreviewDetail
            {
                ItemKey = item.key,
                FolderPath = item.folderFile,
                Label = item.fileName,
                AndroidImageResourceID = item.ImageResourceID(),
                iOSImageFilename = item.ImageName(),
                cellEventDelegate = fileCellDelegate,
                ParentPage = this,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var azioni = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
            azioni.Children.Add(Azione("Apri", OnApri));
            azioni.Children.Add(Azione("Invia file", OnInvia));
            azioni.Children.Add(Azione("Condividi", OnCondividi));
            azioni.Children.Add(Azione("Sposta", OnSposta));
            azioni.Children.Add(Azione("Rinomina", OnRinomina));
            azioni.Children.Add(Azione("Elimina", OnElimina));
            if (item.IsInTopSecretArea())
            {
                azioni.Children.Add(Azione(App.FolderSecure, OnSecureVault));
            }

            Content = new StackLayout
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { preview, azioni }
            };
        }

        Button Azione(string testo, EventHandler handler)
        {
            var button = new Button { Text = testo, BackgroundColor = Color.White, BorderColor = Color.FromHex("E7E7E7"), BorderWidth = 1, BorderRadius = 0 };
            button.Clicked += handler;
            return button;
        }

        void OnApri(object sender, EventArgs e)
        {
            Scarica(() => MessagingCenter.Send<File>(file, "sendFile"));
        }

        void OnInvia(object sender, EventArgs e)
        {
            Scarica(() => MessagingCenter.Send<DetailPage>(this, "SendMail"));
        }

        void OnCondividi(object sender, EventArgs e)
        {
            cellDelegate.CondividiButtonClick(file);
            App.CurrentPage = App.CurrentPageEnum.CondividiFromDettagli;
        }

        /// <summary>
        /// With FromDetail set, FolderPage marks itself SpostaFromDettagli.
        /// </summary>
        void OnSposta(object sender, EventArgs e)
        {
            App.FromDetail = true;
            Navigation.PushAsync(new FolderPage(file, TypeActionFolder.Move));
        }

        /// <summary>
        /// With FromDetail set, the popup sends "CloseDetail" once the rename is queued.
        /// </summary>
        void OnRinomina(object sender, EventArgs e)
        {
            App.FromDetail = true;
            cellDelegate.RinominaButtonClick(file);
        }

        void OnElimina(object sender, EventArgs e)
        {
            App.FromDetail = true;
            cellDelegate.EliminaButtonClick(file);
        }

        void OnSecureVault(object sender, EventArgs e)
        {
            Navigation.PushAsync(new TopSecretPage());
        }

        /// <summary>
        /// Downloads the file into Downloads under its name, where the open and send-mail
        /// receivers look for it, then runs next.
        /// </summary>
        async void Scarica(Action next)
        {
            if (imBusy)
            {
                return;
            }
            imBusy = true;

            LoadingPage loadDownload = new LoadingPage("Download in corso...");
            this.ShowPopup(loadDownload);
            try
            {
                IBLResult<byte[]> result = await Task.Run(() => BLManager.Instance.DownloadFile(file.key));
                this.DismissPopup(loadDownload);
                if (result.Result == true && DependencyService.Get<ISaveFile>().SaveDownloadedFile(file.fileName, result.Data))
                {
                    next();
                }
                else
                {
                    await DisplayAlert("Errore download", "Non è possibile scaricare il file " + file.fileName, "OK");
                }
            }
            catch (Exception ex)
            {
                this.DismissPopup(loadDownload);
                await DisplayAlert("Download", App.IsDebugMode ? "Errore: " + ex.Message : "Si è verificato un errore durante il download", "OK");
            }
            finally
            {
                imBusy = false;
            }
        }
    }
}
