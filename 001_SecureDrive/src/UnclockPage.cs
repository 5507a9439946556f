/*
 * An unlock screen that asks for a PIN or a password, chosen by the constructor flag, in a masked
 * entry with an ACCEDI button. Tapping the button runs OnUnlock, which checks the trimmed input.
 * In PIN mode the input must be non-empty, at least 4 characters and equal to the PIN in the
 * database's first record. In password mode it must be non-empty and at least 8 characters. A
 * failed check shows an Italian alert and stops.
 */
using System;
using Xamarin.Forms;
using SecureDrive.Models;

namespace SecureDrive
{
	public class UnclockPage : ContentPage
	{
        private Label inserisciCodiceSbloccoLabel;
        private Entry codiceSbloccoText;
        private Button unlockButton;
        bool isPin;

        public UnclockPage(bool unlockMode)
		{      
            isPin = unlockMode;
            // The defaults match the PIN text, and the if/else below sets both strings again
            // anyway.
            string inserisciCodiceText = "Inserisci il PIN";
            string codiceSbloccoTextPlace = "PIN di sblocco";

            if (isPin)
            {
                inserisciCodiceText = "Inserisci il PIN";
                codiceSbloccoTextPlace = "PIN di sblocco";
            }
            else
            {
                inserisciCodiceText = "Inserisci la Password";
                codiceSbloccoTextPlace = "Password";
            }

            inserisciCodiceSbloccoLabel = new Label()
            {
                Text = inserisciCodiceText,
                HorizontalOptions = LayoutOptions.Center,
            };

            codiceSbloccoText = new Entry
            {
                Placeholder = codiceSbloccoTextPlace,
                IsPassword = true,
            };
            // The entry starts as an empty string so the Trim calls in OnUnlock have a string to
            // work on before anything is typed.
            codiceSbloccoText.Text = string.Empty;

            unlockButton = new Button
            {
                Text = "ACCEDI",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("0059A1"),
                BorderRadius = 0
            };

            unlockButton.Clicked += OnUnlock;

            var stack = new StackLayout()
            {
                Spacing = 20,
                Padding = new Thickness(Device.OnPlatform(30, 30, 50)),
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Children = {
                    inserisciCodiceSbloccoLabel,
                    codiceSbloccoText,
                    unlockButton,
                }
            };

            var container = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

                Orientation = StackOrientation.Vertical,
                Children = { stack },

                BackgroundColor = Color.FromHex("E7E7E7")
            };

            this.Content = container;

        }

        async void OnUnlock(object sender, EventArgs e)
        {            
            if (isPin)
            {
                // Whitespace-only input such as "  " trims to length 0, so it gets the "not
                // entered" message rather than the too-short one.
                if (codiceSbloccoText.Text.Trim().Length == 0)
                {
                    await DisplayAlert("Errore", "PIN non inserito", "OK");
                    return;
                }

                // Trim removes spaces only at the ends, so " 12 " counts as 2 characters and is
                // rejected.
                if (codiceSbloccoText.Text.Trim().Length < 4)
                {
                    await DisplayAlert("Errore", "Il PIN deve essere di almeno 4 caratteri", "OK");
                    return;
                }

                // A missing record is treated like a wrong PIN. The stored PIN is compared with
                // the trimmed input, so with a stored "1234" the input " 1234 " matches.
                var variables = App.Database.GetFirstItem();
                if (variables == null || variables.PIN != codiceSbloccoText.Text.Trim())
                {
                    await DisplayAlert("Errore", "Il PIN inserito è errato", "OK");
                    return;
                }
            }
            else
            {
                if (codiceSbloccoText.Text.Trim().Length == 0)
                {
                    await DisplayAlert("Errore", "Password non inserita", "OK");
                    return;
                }

                // No stored value is read in password mode; only the length of the trimmed input
                // is checked.
                if (codiceSbloccoText.Text.Trim().Length < 8)
                {
                    await DisplayAlert("Errore", "La Password deve essere di almeno 8 caratteri", "OK");
                    return;
                }
            }            
        }        
    }
}
