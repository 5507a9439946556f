/*
 * Shows a four-box PIN screen and, on confirm, checks the typed digits against the PIN stored in
 * the first database record. The TextChanged and Focused handlers move focus forward as a box
 * fills and back as it empties, so the four boxes act like one field. On a match, a logged-in
 * session is checked for connectivity on a background thread. The result either opens the file
 * page, returns to login, or on Android sends a "Close" message with App.PIN set. Wrong entries
 * are counted on this page instance, and the third one wipes the stored PIN and RememberMe before
 * returning to login.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SecureDrive.BL.Manager;
using SecureDrive.Model.Enum;
using SecureDrive.Models;
using static SecureDrive.App;
using System.Net.NetworkInformation;
using SecureDrive.Extensions;

namespace SecureDrive
{
	public class RequestPINPage : ContentPage
	{
		private ILoginManager LoginManager;
		private PinEntry pin1;
		private PinEntry pin2;
		private PinEntry pin3;
		private PinEntry pin4;
		/// <summary>
		/// Wrong-PIN count kept on this page instance, so a new RequestPINPage starts from zero; a
		/// connected login resets it.
		/// </summary>
		private int failedPINCounter;
		private Button confirm;

		public RequestPINPage(ILoginManager lm)
		{
			App.EnableBackButton = false;
			App.CurrentPage = CurrentPageEnum.PinPage;
			this.LoginManager = lm;
			BackgroundColor = Color.FromHex("E7E7E7");

			Title = "SecureDrive";

			StackLayout mainStackLayout = new StackLayout
			{
				Padding = new Thickness(20),
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Start,
				Spacing = 60
			};

			Label ph1 = new Label
			{
				Text = "Inserisci il tuo PIN",
				XAlign = TextAlignment.Center,
			};

			RelativeLayout pinRelativeLayout = new RelativeLayout();

			StackLayout pinStackLayout = new StackLayout
			{
				Spacing = 10,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			this.pin1 = new PinEntry(new PinEntry.PinEntryParams
			{
				MaxLength = 1
			});
			this.pin1.TextChanged += pin1_TextChanged;

			this.pin2 = new PinEntry(new PinEntry.PinEntryParams
			{
				MaxLength = 1
			});
			this.pin2.TextChanged += pin2_TextChanged;

			this.pin3 = new PinEntry(new PinEntry.PinEntryParams
			{
				MaxLength = 1
			});
			this.pin3.TextChanged += pin3_TextChanged;

			this.pin4 = new PinEntry(new PinEntry.PinEntryParams
			{
				MaxLength = 1
			});

			this.pin4.TextChanged += pin4_TextChanged;
			this.pin4.Focused += pin4_Focused;

			pinStackLayout.Children.Add(this.pin1);
			pinStackLayout.Children.Add(this.pin2);
			pinStackLayout.Children.Add(this.pin3);
			pinStackLayout.Children.Add(this.pin4);


			pinRelativeLayout.Children.Add(pinStackLayout,
				Constraint.RelativeToParent((parent) =>
			{
				// The X offset works out to a quarter of the parent width, e.g. 400 wide gives
				// 400/2 - 400/4 = 100, which centres the row when the row is half the parent's
				// width.
				return (parent.Width / 2 - parent.Width / 4); //horizontally center line
			}), Constraint.Constant(0));

			confirm = new Button
			{
				Text = " CONFERMA ",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("0059A1"),
				BorderRadius = 0,
				VerticalOptions = LayoutOptions.Center
			};

			confirm.Clicked += confirm_Clicked;

			mainStackLayout.Children.Add(ph1);
			mainStackLayout.Children.Add(pinRelativeLayout);
			mainStackLayout.Children.Add(confirm);

			Content = mainStackLayout;

			// FirstFocus is async void, so the constructor returns at its first await and pin1 is
			// focused after the page has been built.
			FirstFocus();
		}

		private async void FirstFocus()
		{
			await Task.Delay(100);

			this.pin1.Focus();
		}

		/// <summary>
		/// A tap on the last box while all four are empty is sent back to pin1, so an empty PIN is
		/// started from the first box.
		/// </summary>
		private async void pin4_Focused(object sender, FocusEventArgs e)
		{
			if (pin1.Length == 0 && pin2.Length == 0 && pin3.Length == 0 && pin4.Length == 0)
			{
				await Task.Delay(10);

				this.pin1.Focus();
			}
		}

		private async void pin5_Focused(object sender, FocusEventArgs e)
		{
			await Task.Delay(10);

			this.pin4.Focus();
		}

		/// <summary>
		/// Clearing pin4 moves back to pin3, unless every box is now empty, in which case focus
		/// jumps straight to pin1.
		/// </summary>
		private async void pin4_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length == 0)
			{
				// Only Android waits 10 ms first; elsewhere nothing is awaited, so the focus
				// change happens inside the TextChanged event itself.
				if (Device.OS == TargetPlatform.Android)
				{
					await Task.Delay(10);
				}

				if (this.pin1.Length == 0
					&& this.pin2.Length == 0
					&& this.pin3.Length == 0
					&& this.pin4.Length == 0)
				{
					this.pin1.Focus();
				}
				else
				{
					this.pin3.Focus();
				}
			}
		}

		/// <summary>
		/// Filling pin3 moves on to pin4 and clearing it moves back to pin2; pin2 follows the same
		/// rule between pin1 and pin3.
		/// </summary>
		private async void pin3_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length > 0)
			{
				if (Device.OS == TargetPlatform.Android)
				{
					await Task.Delay(10);
				}

				this.pin4.Focus();
			}

			if (((Entry)sender).Text.Length == 0)
			{
				if (Device.OS == TargetPlatform.Android)
				{
					await Task.Delay(10);
				}

				this.pin2.Focus();
			}
		}

		private async void pin2_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length > 0)
			{
				if (Device.OS == TargetPlatform.Android)
				{
					await Task.Delay(10);
				}

				this.pin3.Focus();
			}

			if (((Entry)sender).Text.Length == 0)
			{
				if (Device.OS == TargetPlatform.Android)
				{
					await Task.Delay(10);
				}

				this.pin1.Focus();
			}

		}

		/// <summary>
		/// pin1 has only the forward rule, so clearing it leaves focus where it is.
		/// </summary>
		private async void pin1_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (((Entry)sender).Text.Length > 0)
			{
				if (Device.OS == TargetPlatform.Android)
				{
					await Task.Delay(10);
				}

				this.pin2.Focus();
			}
		}

		private async void confirm_Clicked(object sender, EventArgs e)
		{
			AppVariables firstItem = App.Database.GetFirstItem();

			// String concatenation treats a null Text as empty, so "1","2","3","4" gives "1234"
			// and passes; with no stored record or fewer than four characters, the click does
			// nothing and shows no alert.
			if (firstItem != null && (pin1.Text + pin2.Text + pin3.Text + pin4.Text).Length == 4)
			{
				if (pin1.Text + pin2.Text + pin3.Text + pin4.Text == firstItem.PIN)
				{
					if (BLManager.Instance.IsLogged)
					{
						LoadingPage loadingPage = new LoadingPage("Verifica stato connessione...");
						this.ShowPopup(loadingPage);

						// Starts as ERROR so the local has a value before the background lambda
						// overwrites it; it is read only after the await completes.
						ConnectedStatusEnum connectionStatus = ConnectedStatusEnum.ERROR;
						// GetConnectedStatus runs on a pool thread while the loading popup is
						// shown, and the popup is dismissed before the result is acted on.
						await Task.Run(() =>
						{
							connectionStatus = BLManager.Instance.GetConnectedStatus();
						});

						this.DismissPopup(loadingPage);

						switch (connectionStatus)
						{
							case ConnectedStatusEnum.ERROR:
								await DisplayAlert("Attenzione", "Errore durante l’accesso, riprovare.", "Ok");
								break;
							case ConnectedStatusEnum.DISCONNECTED:
								App.Retype = false;
								if (Device.OS == TargetPlatform.iOS)
								{
									ShowLoginPage(this.LoginManager);
								}
								if (Device.OS == TargetPlatform.Android)
								{
									App.PIN = firstItem.PIN;

									MessagingCenter.Send<RequestPINPage>(this, "Close");
								}
								break;
							case ConnectedStatusEnum.CONNECTED:
								failedPINCounter = 0;

								if (Device.OS == TargetPlatform.iOS)
								{
									// A FilePage is built only when this PIN page is the sole page
									// on the stack; otherwise PopAsync below returns to whatever
									// page lies beneath it.
									if(this.Navigation.NavigationStack.Count==1)
									{
										FilePage fp = new FilePage(LoginManager);
										fp.Delegate.BLManager = BLManager.Instance;

										this.LoginManager.ShowFilePage(fp);
									}

									// Retype is set to true only when the check reports
									// connected; every other exit sets it to false.
									App.Retype = true;
									App.PIN = firstItem.PIN;

									await this.Navigation.PopAsync();
								}

								if (Device.OS == TargetPlatform.Android)
								{
									App.Retype = true;
									App.PIN = firstItem.PIN;

									MessagingCenter.Send<RequestPINPage>(this, "Close");
								}
								break;
							default:
								break;
						}
					}
					else
					{
						App.Retype = false;

						if (Device.OS == TargetPlatform.iOS)
						{
							App.ShowLoginPage(this.LoginManager);
						}

						if (Device.OS == TargetPlatform.Android)
						{
							App.PIN = firstItem.PIN;

							MessagingCenter.Send<RequestPINPage>(this, "Close");
						}
					}
				}
				else
				{
					// The count rises before the alert, so the first wrong PIN reads "Tentativo
					// n.1 di 3".
					failedPINCounter += 1;

					if (Device.OS == TargetPlatform.Android)
					{
						DependencyService.Get<IAlert>().ShowAlert("Errore", "PIN errato. Tentativo n." + failedPINCounter + " di 3.", "OK");
					}
					else
					{
						await DisplayAlert("Errore", "PIN errato. Tentativo n." + failedPINCounter + " di 3.", "OK");
					}

					// Clearing the boxes fires their TextChanged handlers in order, and pin4's
					// handler, fired last, finds all four empty and asks for focus on pin1.
					pin1.Text = "";
					pin2.Text = "";
					pin3.Text = "";
					pin4.Text = "";

					// Only the third failure clears the saved PIN and RememberMe; with PIN now
					// empty, no four-character entry can match it on later clicks.
					if (failedPINCounter == 3)
					{
						firstItem.PIN = String.Empty;
						firstItem.RememberMe = 0;
						App.Database.SaveItem(firstItem);
						App.Retype = false;

						if (Device.OS == TargetPlatform.iOS)
						{
							App.ShowLoginPage(this.LoginManager);
						}

						if (Device.OS == TargetPlatform.Android)
						{
							// App.PIN receives the PIN that was just emptied.
							App.PIN = firstItem.PIN;

							MessagingCenter.Send<RequestPINPage>(this, "Close");
							App.ShowLoginPage(this.LoginManager);
						}
					}
				}
			}
		}
	}
}
