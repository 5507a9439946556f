/*
 * Collects an encryption passphrase in two steps and, once both entries match, asks BLManager to
 * set up encryption for App.Username. The first step checks only that at least eight characters
 * were typed, keeps them in the static App.Passphrase and pushes a new instance in retype mode.
 * The retype step compares against that stored value and runs the setup on a background thread. On
 * success it saves BLManager's MK as Base64 in the first database record, notifies listeners of
 * App.CurrentFile and pops to the root page. A 412 reply instead sends a message asking for the
 * passphrase already configured elsewhere.
 */
using System;
using System.Net;
using Xamarin.Forms;
using SecureDrive.BL.Interfaces;
using SecureDrive.BL.Manager;
using System.Threading.Tasks;
using static SecureDrive.App;

namespace SecureDrive
{
	/// <summary>
	/// This page is used twice: the first pass stores the typed passphrase in App.Passphrase, and
	/// the second, with showRetype set to true, has to match it before encryption is set up.
	/// </summary>
	public class SetPassphrase : ContentPage
	{
		private Entry passphrase;
		private Button confirm;
		private bool retype;
		/// <summary>
		/// Set for the whole of confirm_Clicked, so taps made while an alert, navigation or setup
		/// is awaited are ignored.
		/// </summary>
		private bool imBusy;

		public SetPassphrase(bool showRetype)
		{
			App.CurrentPage = CurrentPageEnum.Passphrase;
			this.retype = showRetype;

			Padding = new Thickness(20);
			BackgroundColor = Color.FromHex("E7E7E7");

			Title = "SecureVault";

			StackLayout mainStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Start,
				Spacing = 20
			};

			Label labelPassphrase = new Label
			{
				Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold),
				Text = "Imposta il codice di cifratura",
				XAlign = TextAlignment.Center,
			};

			RelativeLayout passphraseRelativeLayout = new RelativeLayout();

			Label info = new Label
			{
				Text = "Il codice di cifratura ti verrà richiesto ogni volta che accederai alla cartella " + FolderSecure
			};

			Label insPassphrase = new Label
			{
				Text = showRetype ? "Ripeti" : "Inserisci"
			};

			// Layout trace: info sits at Y 10; if it is 40 high, the "Ripeti"/"Inserisci" label
			// lands at 10 + 40 + 20 = 70, and the entry row goes 20 below that label in the same
			// way.
			passphraseRelativeLayout.Children.Add(info,
				Constraint.Constant(0),
				Constraint.Constant(10));

			passphraseRelativeLayout.Children.Add(insPassphrase,
				Constraint.RelativeToView(info, (parent, view) =>
			   {
				   return 0;
			   }),
				Constraint.RelativeToView(info, (parent, view) =>
			 {
				 return view.Y + view.Height + 20;
			 }));

			// Text starts as an empty string, so the Length checks in confirm_Clicked have a value
			// before anything is typed.
			this.passphrase = new Entry { WidthRequest = 280, IsPassword = true, Text = string.Empty };
			StackLayout passphraseEntryStackLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			passphraseEntryStackLayout.Children.Add(this.passphrase);
			passphraseRelativeLayout.Children.Add(passphraseEntryStackLayout,
				Constraint.RelativeToView(insPassphrase, (parent, view) =>
			  {
				  return 0;
			  }),
				Constraint.RelativeToView(insPassphrase, (parent, view) =>
			{
				return view.Y + view.Height + 20;
			}));

			this.confirm = new Button
			{
				Text = " CONFERMA ",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("0059A1"),
				BorderRadius = 0,
				VerticalOptions = LayoutOptions.Center
			};
			confirm.Clicked += confirm_Clicked;

			mainStackLayout.Children.Add(labelPassphrase);
			mainStackLayout.Children.Add(passphraseRelativeLayout);
			mainStackLayout.Children.Add(confirm);

			Content = mainStackLayout;
		}

		async private void confirm_Clicked(object sender, EventArgs e)
		{
			if (this.imBusy)
			{
				return;
			}

			this.imBusy = true;

			// An empty entry gets an error alert in either step.
			if (this.passphrase.Text.Length > 0)
			{
				if (this.retype)
				{
					// The retype must equal the value kept by the first step exactly, case and
					// spacing included.
					if (this.passphrase.Text == App.Passphrase)
					{
						//Setup eMK and eSK
						IBLResult<SecureDrive.Model.Encryption.EncryptionSystemResult> result = null;

						await Task.Run(()=>
						{
							try
							{
								// Runs off the UI thread; an exception is shown here, and a false
								// result by the code after the task, so each failure gets one alert.
								result = BLManager.Instance.EncryptionSetup(App.Username, this.passphrase.Text);

								if (result.Result == true)
								{
									// CurrentPage is switched on the background thread as soon as
									// setup reports success.
									App.CurrentPage = CurrentPageEnum.FilePage;
								}
							}
							catch (Exception ex)
							{
								string message = string.Empty;

								Device.BeginInvokeOnMainThread(()=>
								{
									if (App.IsDebugMode)
									{
										message = "Errore: " + ex.Message;
									}
									else
									{
										message = "Si è verificato un errore durante Encryption";
									}

									DisplayAlert("Passphrase", message, "OK");
								});
							}
						});

						// Success needs a non-null result whose Result is true; a null result
						// means the setup threw and its alert was already queued.
						if(result != null && result.Result != null && result.Result == true)
						{
							var appVariable = App.Database.GetFirstItem();
							// MK is read from BLManager after setup and stored as Base64 in the
							// same first record that holds the PIN.
							appVariable.MK = Convert.ToBase64String(BLManager.Instance.MK);
							App.Database.SaveItem(appVariable);

							if (App.CurrentFile != null)
							{
								// Listeners waiting on the current file are told the passphrase is
								// ready before the stack is popped.
								MessagingCenter.Send<Model.FileList.File>(App.CurrentFile, "RequestPassphrase_Ok");
							}

							await Navigation.PopToRootAsync();
						}
						else if (result != null && result.ResponseHttpStatusCode == HttpStatusCode.PreconditionFailed)//status code 412
						{
							await DisplayAlert("Attenzione", "Codice di cifratura già configurato da un altro client. Ti verrà richiesta il codice di cifratura configurato", "OK");
							MessagingCenter.Send<SetPassphrase>(this, "SetPassphrase_RequestPassphrase");
						}
						else if (result != null)
						{
							await DisplayAlert("Attenzione", "Errore nella configurazione della cifratura, riprovare.", "OK");
						}
					}
					else
					{
						await DisplayAlert("Attenzione", "Errore nella conferma del codice di cifratura", "OK");
					}
				}
				else
				{
					// Length rule: "abc12345" (8 characters) passes, while "abc1234" (7) is
					// rejected here.
					if (this.passphrase.Text.Length < 8)
					{
						await DisplayAlert("Attenzione", "Inserire minimo 8 caratteri", "OK");
					}
					else
					{
						// The value is stored before the push so the retype instance can compare
						// against it.
						App.Passphrase = this.passphrase.Text;
						await Navigation.PushAsync(new SetPassphrase(true));
					}
				}
			}
			else
			{
				await DisplayAlert("Errore", "Inserire codice di cifratura prima di procedere", "OK");
			}

			// Reached on every path that completes, re-enabling the button after the awaits above.
			this.imBusy = false;
		}
	}
}
