/*
 * Shows a similar three-field form with cancel and save buttons. Saving sends the current and new
 * values, together with App.Username, to BLManager.Instance.ChangePassPhrase. Validation follows
 * the same order as ChangePasswordPage but is collapsed into one if/else chain that picks a single
 * error message. The service is called only when every check passes. Success pops the page; any
 * failure shows the chosen message through IAlert on Android or DisplayAlert elsewhere. Unlike
 * ChangePasswordPage, this page never writes App.CurrentPage.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using Newtonsoft.Json;

using SecureDrive.BL.Manager;

namespace SecureDrive
{
    public class ChangePasswordTopSecretPage : ContentPage
    {
        Entry passwordAttualeText;
        Entry passwordNuovaText;
        Entry passwordConfermaText;

        Button confirmButton;
        Button backButton;

        Label labelPassword;

        public ChangePasswordTopSecretPage()
        {
            Title = "Modifica password";


            labelPassword = new Label()
            {
                Text = "Una volta modificata la password, i dispositivi collegati non avranno accesso al tuo SecureDrive fino a che non accederai aggiornando la password",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("404040"),
                Font = Font.BoldSystemFontOfSize(NamedSize.Large)
            };

            passwordAttualeText = new Entry
            {
                Placeholder = "Password attuale",
                IsPassword = true,
            };
            passwordAttualeText.SetBinding(Entry.TextProperty, "Password attuale");

            passwordNuovaText = new Entry
            {
                Placeholder = "Nuova password",
                IsPassword = true,
            };
            passwordNuovaText.SetBinding(Entry.TextProperty, "Nuova password");

            passwordConfermaText = new Entry
            {
                Placeholder = "Ripeti nuova password",
                IsPassword = true,
            };
            passwordConfermaText.SetBinding(Entry.TextProperty, "Ripeti nuova assword");

            backButton = new Button
            {
                Text = "ANNULLA",
                TextColor = Color.FromHex("404040"),
                BorderRadius = 0,
            };
            backButton.Clicked += OnBack;

            confirmButton = new Button
            {
                Text = "SALVA",
                TextColor = Color.FromHex("404040"),
                BorderRadius = 0,
                MinimumWidthRequest = backButton.Width,
            };
            confirmButton.Clicked += OnConfirm;



            StackLayout panelPassword = new StackLayout()
            {
                Spacing = 25,
                Padding = 15,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = { passwordAttualeText, passwordNuovaText, passwordConfermaText }
            };

            // A horizontal row that places cancel to the left of save; EndAndExpand pushes the row
            // to the bottom of the page.
            StackLayout bottoni = new StackLayout()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { backButton, confirmButton }
            };

            StackLayout stackLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10, 10, 10, 10),
                Children =
                {
                    labelPassword,
                    panelPassword, bottoni
                },
            };

            Content = stackLayout;
        }

        /// <summary>
        /// Checks the fields as ChangePasswordPage does, then changes the SecureVault passphrase:
        /// the master key is wrapped again under the new one (BLManager.ChangePassPhrase).
        /// </summary>
        public void OnConfirm(object sender, EventArgs e)
        {
            // errore stays null only in the success branch, and that branch returns early. So the
            // alert below always receives a message.
            string errore = null;
            // This comparison trims both sides and treats null as empty, so two blank fields count
            // as equal and trigger this message first.
            if ((passwordNuovaText.Text ?? "").Trim() == (passwordAttualeText.Text ?? "").Trim())
            {
                errore = "La nuova password deve essere diversa dalla precedente";
            }
            else if ((passwordNuovaText.Text ?? "").Length < 8)
            {
                errore = "La password deve essere minimo di 8 caratteri";
            }
            else if (passwordNuovaText.Text != passwordConfermaText.Text)
            {
                errore = "Le due password non corrispondono. Reinserire la conferma";
                // The confirmation field is cleared and focused before the alert is raised.
                passwordConfermaText.Text = "";
                passwordConfermaText.Focus();
            }
            else if (BLManager.Instance.ChangePassPhrase(App.Username, passwordAttualeText.Text ?? "", passwordNuovaText.Text).Result == true)
            {
                // Pops the page without awaiting and returns, so no alert is shown.
                this.Navigation.PopAsync();
                return;
            }
            else
            {
                errore = "Non è stato possibile cambiare password";
            }

            if (Device.OS == TargetPlatform.Android)
            {
                DependencyService.Get<IAlert>().ShowAlert("Errore", errore, "OK");
            }
            else
            {
                DisplayAlert("Errore", errore, "OK");
            }
        }

        /// <summary>
        /// Cancel pops the page without calling the service, so the typed values are discarded.
        /// </summary>
        public void OnBack(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }
    }
}
