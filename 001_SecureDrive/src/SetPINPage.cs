/*
 * Builds a four-box PIN setup screen that is used twice in a row. The first pass stores the typed
 * digits in App.PIN and pushes a second instance with showRetypePIN true. The second pass compares
 * its digits with App.PIN and, on a match, saves the PIN with RememberMe set in the first database
 * record. Focus moves forward as a digit is typed and back as a box is cleared, and a hidden fifth
 * entry sends focus back to the fourth box. App.OldPage and App.CurrentPage record the page being
 * left and restore it after a successful retype.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using SecureDrive.Models;

namespace SecureDrive
{
	public class SetPINPage:ContentPage
	{
		PinEntry pin1,pin2,pin3,pin4,pin5;
		Button confirm;
		bool retype;
		ILoginManager LoginManager;
		public SetPINPage (ILoginManager lm,bool showRetypePIN)
		{
			// Only a first-pass page opened without a login manager subscribes: the retype page
			// pops itself and then sends "CloseSetPIN", and this handler pops the first page too,
			// unsubscribing so it runs once.
			if (lm == null &! showRetypePIN) {
				MessagingCenter.Subscribe<SetPINPage> (this, "CloseSetPIN", (arg) => {
					Task.Run (() => {
						// The 600 ms wait runs on a background task, so the pop is marshalled back
						// to the UI thread.
						Task.Delay (600).Wait ();
						MessagingCenter.Unsubscribe<SetPINPage> (this, "CloseSetPIN");
						Device.BeginInvokeOnMainThread (() => {
							this.Navigation.PopAsync (false);

						});

					});

				});
			}
			// Only the first pass saves OldPage, so the retype page does not overwrite it with
			// PinPage.
			if (!showRetypePIN) {
				App.OldPage = App.CurrentPage;
				App.CurrentPage = App.CurrentPageEnum.PinPage;
			}
			LoginManager = lm;
			retype = showRetypePIN;
			this.Padding = new Thickness (20);
			BackgroundColor = Xamarin.Forms.Color.FromHex ("E7E7E7");
			Title = "SecureDrive";
			var main = new StackLayout{ Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Start, Spacing = 20 };
			var Labelpin = new Label{ Text = "Imposta il tuo PIN", Font = Font.SystemFontOfSize(NamedSize.Large).WithAttributes(FontAttributes.Bold), XAlign = TextAlignment.Center };
			RelativeLayout layoutLabelPin = new RelativeLayout ();

			var info = new Label{ Text = "Il PIN ti verrà richiesto ogni volta che aprirai l'App SecureDrive" };
			var inspin = new Label{ Text = retype ? "Ripeti" : "Inserisci" };
			layoutLabelPin.Children.Add (
				info
				, Constraint.Constant (0)
				, Constraint.Constant (10));
			layoutLabelPin.Children.Add (
				inspin
				, Constraint.RelativeToView (info
					, (parent,view) => {
						// The prompt label keeps the same x of 0 as the info text, 20 units below
						// it.
						return 0;
					})
				, Constraint.RelativeToView (info, (parent, view) => {
					return view.Y + view.Height + 20;
				}));
			var layoutPin = new StackLayout{ Spacing = 10, Orientation = StackOrientation.Horizontal , VerticalOptions=LayoutOptions.CenterAndExpand};
			pin1 = new PinEntry (new PinEntry.PinEntryParams () {
				MaxLength=1
			});
			pin1.TextChanged += pin1_TextChanged;
			pin2 = new PinEntry (new PinEntry.PinEntryParams () {
				MaxLength=1
			});
			pin2.TextChanged += pin2_TextChanged;
			pin3 = new PinEntry (new PinEntry.PinEntryParams () {
				MaxLength=1
			});
			pin3.TextChanged += pin3_TextChanged;
			pin4 = new PinEntry (new PinEntry.PinEntryParams () {
				MaxLength=1
			});
			pin4.TextChanged += pin4_TextChanged;
			pin5 = new PinEntry(new PinEntry.PinEntryParams () {
				MaxLength=1
			});
			// pin5 is never placed in the digit row; it is added hidden to the main layout and
			// only serves as a focus target.
			pin5.Focused +=pin5_Focused;
			pin5.IsVisible = false;
			layoutPin.Children.Add (pin1);
			layoutPin.Children.Add (pin2);
			layoutPin.Children.Add(pin3);
			layoutPin.Children.Add (pin4);
			layoutLabelPin.Children.Add (
				layoutPin
				, Constraint.RelativeToParent (parent => {
					// This works out to a quarter of the width, e.g. a 400-wide parent puts the
					// row at x = 100.
					return parent.Width / 2 - parent.Width / 4;
				})
				, Constraint.RelativeToView (inspin, (parent, view) => {
					return view.Y + view.Height + 20;
				}));
			confirm = new Button () {
				Text = " CONFERMA ", TextColor = Color.White,
				BackgroundColor= Color.FromHex("0059A1"), BorderRadius=0,
				VerticalOptions=LayoutOptions.Center};
			confirm.Clicked+=confirm_Clicked;
			main.Children.Add (Labelpin);
			main.Children.Add (layoutLabelPin);
			main.Children.Add (confirm);
			main.Children.Add(pin5);
			this.Content = main;
		}
		/// <summary>
		/// pin4 moves focus here after a digit is typed, and this handler hands focus back to pin4
		/// after 10 ms.
		/// </summary>
		private async void pin5_Focused (object sender, FocusEventArgs e)
		{
			await Task.Delay (10);
			pin4.Focus ();
		}
		/// <summary>
		/// A cleared last box goes to pin1 when every box is empty, otherwise to pin3.
		/// </summary>
		private async void pin4_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length == 0) {
				// On Android, focus changes wait 10 ms first; other platforms move focus at once.
				if (Device.OS == TargetPlatform.Android) {
					await Task.Delay(10);
				}
				if (pin1.Text.Length == 0 && pin2.Text.Length == 0 && pin3.Text.Length == 0 && pin4.Text.Length == 0) {
					pin1.Focus();
				} else {
					pin3.Focus();
				}
			}
			else
			{
				if (Device.OS == TargetPlatform.Android) {
					await Task.Delay(10);
				}
				pin5.Focus();
			}
		}
		private async void pin3_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length > 0)
			{
				if (Device.OS == TargetPlatform.Android) {
					await Task.Delay(10);
				}
				pin4.Focus();
			}
			// Both checks test the same text, so at most one branch runs per change.
			if (((Entry)sender).Text.Length == 0)
			{
				if (Device.OS == TargetPlatform.Android) {
					await Task.Delay(10);
				}
				pin2.Focus();
			}
		}
		private async void pin2_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length > 0)
			{
				if (Device.OS == TargetPlatform.Android) {
					await Task.Delay(10);
				}
				pin3.Focus();
			}
			if (((Entry)sender).Text.Length == 0)
			{
				if (Device.OS == TargetPlatform.Android) {
					await Task.Delay(10);
				}
				pin1.Focus();
			}
		}
		/// <summary>
		/// The first box has no backward move when it is cleared.
		/// </summary>
		private async void pin1_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length > 0)
			{
				if (Device.OS == TargetPlatform.Android) {
					await Task.Delay(10);
				}
				pin2.Focus();
			}
		}

		private async void confirm_Clicked(object sender, EventArgs e)
		{
            AppVariables appvar;
			// Each box holds at most one character, so a length of 4 means every box is filled.
			if ((pin1.Text + pin2.Text + pin3.Text + pin4.Text).Length == 4)
			{
				if (retype)
				{
					// App.PIN was set by the first-pass page before it pushed this one.
					if ((pin1.Text + pin2.Text + pin3.Text + pin4.Text) == App.PIN)
					{
                        appvar = App.Database.GetFirstItem();
                        appvar.PIN = App.PIN;
                        appvar.RememberMe = 1;
                        App.Database.SaveItem(appvar);
                        // With a login manager, the file page is shown and "Close" is sent;
                        // without one, this page pops itself and "CloseSetPIN" lets the first-pass
                        // page pop too.
                        if (LoginManager != null)
                        {
                            FilePage fp = new FilePage(LoginManager);
                            fp.Delegate.BLManager = BL.Manager.BLManager.Instance;
                            App.EnableBackButton = true;
                            LoginManager.ShowFilePage(fp);
							App.Retype = true;
							MessagingCenter.Send<SetPINPage>(this, "Close");
                            
                        }
                        else
                        {
							Navigation.PopAsync (false);
							MessagingCenter.Send<SetPINPage>(this, "CloseSetPIN");
                        }
                        // Restores the page recorded when the first pass was opened.
                        App.CurrentPage = App.OldPage;
                    }
					else
					{
						// The Android alert is not awaited, so the boxes are cleared right away;
						// other platforms clear them after the alert is dismissed.
						if (Device.OS == TargetPlatform.Android)
							DependencyService.Get<IAlert>().ShowAlert("Errore", "Errore nella conferma PIN", "OK");
						else
							await DisplayAlert("Errore", "Errore nella conferma PIN", "OK");
						// Clearing the boxes also fires their TextChanged handlers, which move
						// focus backward before pin1 gets it explicitly.
						pin1.Text = "";
						pin2.Text = "";
						pin3.Text = "";
						pin4.Text = "";
						pin1.Focus();
					}
				}
				else
				{
					// First pass: keep the digits in App.PIN and push the retype page, passing the
					// same login manager.
					App.PIN = pin1.Text + pin2.Text + pin3.Text + pin4.Text;
                    if (LoginManager != null)
                    {
                        await Navigation.PushAsync(new SetPINPage(LoginManager, true));
                    }
                    else
                    {
                        await Navigation.PushAsync(new SetPINPage(null, true));
                    }
				}
			}
			else
			{
				// Reached when any box is empty.
				await DisplayAlert ("Errore", "Inserire PIN prima di procedere", "OK");
			}
		}
	}
}
