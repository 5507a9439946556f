/*
 * Builds an account summary page and fills it in the background. The constructor lays out empty
 * labels plus the last-modified line, then starts GetAccountInformation. That method calls the
 * business layer on a worker thread, then writes the labels or shows an alert back on the main
 * thread. A loading popup covers the page until the reply arrives.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SecureDrive.BL.Manager;
using SecureDrive.Extensions;

namespace SecureDrive
{
    /// <summary>
    /// Account page of the action-bar item "My SecureDrive": what BLManager.GetAccountInformation
    /// returns (e-mail, space used of the quota, expiry) and the last-modified date it is given.
    /// </summary>
    public class MySecureDrivePage : ContentPage
    {
        Label email;
        Label spazio;
        Label scadenza;

        public MySecureDrivePage(DateTime lastModifiedDate)
        {
            Title = "My SecureDrive";
            // Set as soon as the page is built, before it is shown.
            App.CurrentPage = App.CurrentPageEnum.MySecureDrive;

            email = new Label();
            spazio = new Label();
            scadenza = new Label();
            var ultimaModifica = new Label { Text = "Ultima modifica: " + lastModifiedDate.ToString("dd/MM/yyyy HH:mm") };

            Content = new StackLayout
            {
                Padding = new Thickness(15),
                Spacing = 15,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = { email, spazio, scadenza, ultimaModifica }
            };

            // The load is started but not awaited, so the page first appears with blank labels
            // that are filled later.
            GetAccountInformation();
        }

        /// <summary>
        /// Reads the account off the UI thread while a loading popup is shown; sizes are in bytes
        /// and shown in MB.
        /// </summary>
        void GetAccountInformation()
        {
            LoadingPage lp = new LoadingPage("Caricamento in corso...");
            this.ShowPopup(lp);

            Task.Run(() =>
            {
                try
                {
                    var result = BLManager.Instance.GetAccountInformation();

                    // Labels and popups may only be touched on the main thread, so the result is
                    // handed over there.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(lp);
                        if (result.Result == true && result.Data != null)
                        {
                            email.Text = "Account: " + result.Data.email;
                            // Dividing by 1048576 (1024 × 1024) turns bytes into MB, so 5242880
                            // bytes show as 5 MB.
                            spazio.Text = String.Format("Spazio utilizzato: {0:0.##} MB di {1:0.##} MB ({2}%)", result.Data.used_space / 1048576, result.Data.max_quota / 1048576, result.Data.GetUsePercentage);
                            scadenza.Text = "Scadenza: " + result.Data.expiration_date.ToString("dd/MM/yyyy");
                        }
                        else
                        {
                            DisplayAlert("My SecureDrive", "Non è stato possibile recuperare le informazioni dell'account", "OK");
                        }
                    });
                }
                catch (Exception ex)
                {
                    // An exception from the call still dismisses the popup, so the page is not
                    // left covered.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DismissPopup(lp);
                        DisplayAlert("My SecureDrive", App.IsDebugMode ? "Errore: " + ex.Message : "Si è verificato un errore durante il recupero delle informazioni dell'account", "OK");
                    });
                }
            });
        }
    }
}
