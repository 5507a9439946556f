/*
 * Asks for the encryption passphrase with the back button disabled and checks it through the
 * business-layer manager. confirm_Clicked loads the first stored AppVariables item. If that item
 * exists and the entry is not empty, it passes VerificaPassphrase and CallbackVerificaPassphrase
 * to App.LoadModalWithMessage. VerificaPassphrase stores the check's outcome in the result field.
 * The callback reads it to either save the key and pop to the root page, or show a retry alert.
 */
using Xamarin.Forms;
using System;
using SecureDrive.BL.Interfaces;
using SecureDrive.BL.Manager;
using SecureDrive.Models;

#pragma warning disable 1591
namespace SecureDrive
{
    public class RequestPassphrase : ContentPage
    {
		Entry passphrase;
		Button confirm;
		/// <summary>
		/// Written by VerificaPassphrase and read by CallbackVerificaPassphrase, so the callback
		/// has to run after the check.
		/// </summary>
		IBLResult result;
		 AppVariables item;

        public RequestPassphrase()
 		{
            App.EnableBackButton = false;

			App.CurrentPage = App.CurrentPageEnum.Passphrase;

            this.BackgroundColor = Color.FromHex("E7E7E7");
            this.Title = "SecureVault";
            
            StackLayout mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20),
                VerticalOptions = LayoutOptions.Start,
                Spacing = 60
            };

                    
            Label passphraseLabel = new Label()
            {
                Text = "Inserisci il codice di cifratura",
                XAlign = Xamarin.Forms.TextAlignment.Center
            };


			var cryptoOut = new RelativeLayout();

            StackLayout content = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

			passphrase = new Entry() { WidthRequest = 280, IsPassword = true };


			content.Children.Add(passphrase);

			cryptoOut.Children.Add (content, Constraint.Constant (0), Constraint.Constant (0));
						
			confirm = new Button
			{
				Text = " CONFERMA ",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("0059A1"),
				BorderRadius= 0,
				VerticalOptions = LayoutOptions.Center
			};
			confirm.Clicked += confirm_Clicked;
			
			
			mainStack.Children.Add(passphraseLabel);
			        
			mainStack.Children.Add(cryptoOut);

			mainStack.Children.Add(confirm);
			

            this.Content = mainStack;
            

        }


		private void VerificaPassphrase ()
		{
			App.EnableBackButton = false;

			try
			{
				 // An exception is reported through an alert on the main thread, with its text
				 // only in debug mode.
				 result = BLManager.Instance.GetMK(App.Username, passphrase.Text);
			}
			catch (Exception ex) 
			{
				string message = string.Empty;

				Device.BeginInvokeOnMainThread (() => 
					{

						if (App.IsDebugMode)
							message = "Errore: " + ex.Message;
						else
							message = "Si è verificato un errore durante verifica codice di cifratura";
									
						DisplayAlert ("Passphrase", message, "OK"); 
						
					});
				
			}

			
		}

		private async void CallbackVerificaPassphrase()
		{
			App.EnableBackButton = true;

			// Only an explicit true result counts as success; a null result or null value falls
			// through to the retry alert.
			if (result != null && result.Result != null && result.Result.Value)
			{

				// The manager's MK bytes are stored Base64-encoded in the first database item and
				// saved.
				item.MK = Convert.ToBase64String (BLManager.Instance.MK);

				App.Database.SaveItem (item);

				// A current file, if set, is signalled with RequestPassphrase_Ok before the page
				// stack is popped back to the root.
				if (App.CurrentFile != null)
					MessagingCenter.Send (App.CurrentFile, "RequestPassphrase_Ok");


				App.CurrentPage = App.CurrentPageEnum.FilePage;
				await Navigation.PopToRootAsync ();




			} 
			else
			{

				await DisplayAlert ("Attenzione", "codice di cifratura errata: riprovare", "OK");
			}
		}

		void confirm_Clicked (object sender, EventArgs e)
		{
			item = App.Database.GetFirstItem ();



			// Nothing happens when no stored item exists or the passphrase is empty.
			if ((item != null) && !string.IsNullOrEmpty(passphrase.Text))
			{

				App.LoadModalWithMessage(this, "Verifica codice di cifratura in corso...", VerificaPassphrase, CallbackVerificaPassphrase);



			}
		}
	}
}
