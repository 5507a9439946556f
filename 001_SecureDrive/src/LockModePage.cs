/*
 * Builds a page where the user chooses password or PIN protection with two switches kept in
 * opposite states, types a PIN twice, and presses a button that stores the choice. Each switch's
 * Toggled handler flips the other switch and enables the PIN entries only in PIN mode. OnConferma
 * then reads switchPIN to decide whether the PIN checks apply, and writes the PIN, or an empty
 * string in password mode, into the first database record.
 */
using SecureDrive.Models;
using System;
using Xamarin.Forms;

namespace SecureDrive
{
	public class LockModePage: ContentPage
	{
		Label ScegliMetodo;
		Label labelSwitchPassword;
		Switch switchPassword;
		Label labelSwitchPIN;
		Switch switchPIN;
		Entry PINText;
		Entry confermaPINText;
		Button confermaButton;

		public LockModePage()
		{
			ScegliMetodo = new Label
			{
				Text = "Come vuoi proteggere i tuoi documenti?",
				VerticalOptions = LayoutOptions.Center
			};

			labelSwitchPassword = new Label
			{
				Text = "Con la password",
				VerticalOptions = LayoutOptions.Center
			};

			switchPassword = new Switch
			{
				IsEnabled = true,
				VerticalOptions = LayoutOptions.Center
			};
			// The initial state is set before the handler is attached, so no Toggled event fires
			// during construction.
			switchPassword.IsToggled = true;
			switchPassword.Toggled += OnPasswordChanged;

			var LayoutSwitchPassword = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					labelSwitchPassword, switchPassword
				}
			};


			labelSwitchPIN = new Label
			{
				Text = "Con un PIN",
				VerticalOptions = LayoutOptions.Center
			};
			switchPIN = new Switch
			{
				IsEnabled = true,
				VerticalOptions = LayoutOptions.Center
			};
			switchPIN.IsToggled = false;
			switchPIN.Toggled += OnPinChanged;

			var LayoutSwitchPIN = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					labelSwitchPIN, switchPIN
				}
			};

			PINText = new Entry
			{
				Placeholder = "Inserisci PIN",
				IsPassword = true
			};

			// Gives Text a non-null starting value, which the Trim calls in OnConferma rely on.
			PINText.Text = String.Empty;

			confermaPINText = new Entry
			{
				Placeholder = "Conferma PIN",
				IsPassword = true
			};

			confermaPINText.Text = String.Empty;

			var LayoutPIN = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					PINText, confermaPINText
				}
			};

			confermaButton = new Button
			{
				Text = "ACCEDI",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("0059A1"),
				BorderRadius = 0
			};

			confermaButton.Clicked += OnConferma;

			Content = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children =
				{
					ScegliMetodo, LayoutSwitchPassword, LayoutSwitchPIN, LayoutPIN, confermaButton
				}
			};
		}

		void OnPasswordChanged(object sender, ToggledEventArgs e)
		{
			var mySwitch = (Switch)sender;
			// Setting switchPIN raises OnPinChanged, which sets switchPassword to the value it
			// already has, so no further Toggled event follows.
			switchPIN.IsToggled = !mySwitch.IsToggled;
			PINText.IsEnabled = !mySwitch.IsToggled;
			confermaPINText.IsEnabled = !mySwitch.IsToggled;
		}

		void OnPinChanged(object sender, ToggledEventArgs e)
		{
			var mySwitch = (Switch)sender;
			switchPassword.IsToggled = !mySwitch.IsToggled;
			PINText.IsEnabled = mySwitch.IsToggled;
			confermaPINText.IsEnabled = mySwitch.IsToggled;
		}

		void OnConferma(object sender, EventArgs e)
		{
			// Checks run in order on the trimmed PIN: empty, shorter than 4, then mismatch with
			// the confirmation. For example, "12" passes the first check and stops at the second,
			// while " 1234 " with confirmation "1234" passes all three.
			if (switchPIN.IsToggled && PINText.Text.Trim().Length == 0)
			{
				DisplayAlert("Errore", "PIN non inserito", "OK");
				return;
			}

			if (switchPIN.IsToggled && PINText.Text.Trim().Length < 4)
			{
				DisplayAlert("Errore", "Il PIN deve essere di almeno 4 caratteri", "OK");
				return;
			}

			if (switchPIN.IsToggled && PINText.Text.Trim() != confermaPINText.Text.Trim())
			{
				DisplayAlert("Errore", "Incongruenza tra PIN e conferma PIN", "OK");
				return;
			}


			var current = App.Database.GetFirstItem();
			// Password mode clears any stored PIN by writing an empty string.
			current.PIN = switchPIN.IsToggled ? PINText.Text.Trim() : String.Empty;

			App.Database.SaveItem(current);
		}
	}


}
