/*
 * Builds the login form and runs the sign-in flow, from the button or automatically from the
 * constructor when a remembered PIN is stored. OnLogin sets App.Username and App.PIN, checks the
 * network and makes sure a local AppVariables row exists. LoginAndPushFilePage then works on a
 * background task: loginAndLink does the password login for a device that is not remembered, then
 * creates the RSA keys and links the device for a ClientID when the keys are missing. A signed
 * challenge follows, and the flow ends on the PIN setup page or the file or folder page. Failure
 * paths close the loading popup, restore the form and re-enable the back button.
 */
using System;

using Xamarin.Forms;
using System.Threading.Tasks;
using SecureDrive.BL.Interfaces;
using SecureDrive.Extensions;
using System.Collections.Generic;
using SecureDrive.Api.Interfaces;
using SecureDrive.BL.Manager;
using SecureDrive.Model;
using SecureDrive.Model.Challenge;
using System.Net;
using SecureDrive.Model.Login;
using SecureDrive.Model.Link;
using SecureDrive.Model.ClientList;
using SecureDrive.Models;

namespace SecureDrive
{
	//+------------------------------------------------------+
	//| Descrizione: pagina di login                         |
	//+------------------------------------------------------+
	public class LoginPage : ContentPage
	{
		private Image image;
		private Entry usernameText;
		private Entry passwordText;
		private Label labelSwitch;
		private Switch switchRemember;
		private Button loginButton;
		private Label passwordForgot;
		private Label loginResult;
		private LoginParams loginParams; // Piccolo Hack .. evito di fare litigare quello di Apple con il membro presente in App.cs
		private Label version;

		private bool errorHttp = false;
		/// <summary>
		/// Set to true only by login, after the server accepts the credentials in the current
		/// attempt. inizializeKeyRSA reads it to decide whether to check the stored ClientID
		/// against the server's client list, and LoginAndPushFilePage reads it to decide whether to
		/// call Logout.
		/// </summary>
		private bool isLoginOk = false;

		/// <summary>
		/// The full login form. The constructor may swap Content for an empty layout during an
		/// automatic login, and the error paths put this panel back so the user can retry.
		/// </summary>
		private StackLayout panelPage;
		//+------------------------------------------------------+
		//| Proprietà:  ILoginManager                            |
		//+------------------------------------------------------+
		public ILoginManager LoginManager { get; private set; }

		//+------------------------------------------------------+
		//| Costruttore                                          |
		//+------------------------------------------------------+
		public LoginPage(ILoginManager ilm)
		{
			
			LoginManager = ilm;

			// Piccolo Hack .. evito di fare litigare quello di Apple con il membro presente in App.cs
			loginParams = new LoginParams
			{
				Username = "",
				Password = ""
			};

			// The Entry bindings below resolve against this object, so the login steps read the
			// typed values from loginParams rather than from the controls.
			this.BindingContext = loginParams;

			usernameText = new Entry()
			{
				Placeholder = "Username",
			};

			passwordText = new Entry()
			{
				Placeholder = "Password",
				IsPassword = true
			};

			// Utilizzo SetBinding che genera un errore segnalato dal compilatore ma non blocca l'esecuzione.
			// Questa operazione consente di collegare il controllo Entry con il campo della classe Login. E' necessario 
			// per poter interrogare il campo quando viene fatto il tap e quindi estrarne il valore...il modo standard è di usare un command il cui
			// parametro è un binding di una proprietà di un oggetto eredidato da INotifyPropertyChanged... applicare
			// tale modo di procedere sarebbe complesso e al momento non giustificato
			usernameText.SetBinding(Entry.TextProperty, "Username");
			usernameText.IsEnabled = true;

			passwordText.SetBinding(Entry.TextProperty, "Password");

			labelSwitch = new Label()
			{
				Text = "Ricordami",
				VerticalOptions = LayoutOptions.Center,
			};

			switchRemember = new Switch()
			{
				IsEnabled = true,
				VerticalOptions = LayoutOptions.Center
			};

			// Only turning the switch off does anything in the handler; turning it on is stored
			// later, during the login flow.
			switchRemember.Toggled += switchRemember_Toggled;

			image = new Image()
			{
				Source = "SecureDrive.png"
			};

			passwordForgot = new Label()
			{
				Text = "Password dimenticata?",
				HorizontalOptions = LayoutOptions.Center,
			};

			loginResult = new Label()
			{
				IsVisible = false
			};

			version = new Label()
			{
				Text = "Versione 1.4",
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Color.FromRgb(31,104,171)
			};

			loginButton = new Button()
			{
				Text = "ACCEDI",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("0059A1"),
				BorderRadius = 0,
			};

			loginButton.Clicked += OnLogin; // vedi metodo OnLogin -> tentativo di login

			StackLayout switchLayout;
			switchLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Children =
			{
				switchRemember,
				labelSwitch,
			}
			};

			StackLayout header = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(30, 30, 30, 0),
				Children =
				{
					image
				}
			};

			var formLayout = new StackLayout
			{
				Spacing = 20,
				Padding = new Thickness(30, 0, 30, 30),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical,
				Children =
				{
					usernameText,
					passwordText,
					switchLayout,
					loginButton,
					version,
					loginResult,
			   }
			};

			this.panelPage = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.FromHex("E7E7E7"),
				Children =
				{
					header, formLayout
				}
			};

			this.BackgroundColor = Color.FromHex("E7E7E7");
			this.Content = panelPage;

			// --- Ricordami
			// Acquisisco l'username se memorizzato nelle variabili di applicazione
			if (!string.IsNullOrWhiteSpace(App.Username))
			{
				// A username already held in App is reused and the field is locked, so only the
				// password can be typed for that account.
				loginParams.Username = App.Username;
				usernameText.IsEnabled = false;
				
			}

			AppVariables itemDB = App.Database.GetFirstItem();
			// An automatic login needs a stored row with RememberMe above 0 and a non-blank PIN.
			// The form is replaced by an empty panel so it is hidden while the background login
			// runs.
			if (itemDB != null && itemDB.RememberMe > 0 && !string.IsNullOrWhiteSpace(itemDB.PIN))
			{
				StackLayout panelPagex;
				panelPagex = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Vertical,
					BackgroundColor = Color.FromHex("E7E7E7")
				};
				this.Content = panelPagex;

				// A null sender marks the automatic path: OnLogin then leaves App.Retype
				// unchanged, and the final branch of LoginAndPushFilePage does not save the switch
				// state before opening the file page.
				OnLogin(null, null);
			}
		}
		//+------------------------------------------------------+
		//| Descrizione: rimozione dati salvati nel database se  |
		//|              switch ricordami è spento               |
		//+------------------------------------------------------+
		void switchRemember_Toggled(object sender, ToggledEventArgs e)
		{
			// Turning the switch off clears both RememberMe and the PIN in the first stored row,
			// so the next start does not log in automatically; the row is saved right away.
			if (!switchRemember.IsToggled)
			{
				AppVariables itemDB = App.Database.GetFirstItem();
				if (itemDB != null)
				{
					itemDB.RememberMe = 0;
					itemDB.PIN = string.Empty;
					App.Database.SaveItem(itemDB);
				}
			}
		}
		//+------------------------------------------------------+
		//| Descrizione: collegamento al serve e pushing pagina  |
		//+------------------------------------------------------+
		private void OnLogin(object sender, EventArgs e)
		{
			// A button tap resets App.Retype, which makes LoginAndPushFilePage run the challenge
			// again; an automatic call keeps the current value.
			if (sender != null)
			{
				App.Retype = false;
			}

			// Se isDisconnected è true, viene fatto il logout alla chiusura dell'app
			// Essendo il metodo OnLogin che và a riattivare la sessione, se non rimetto isDisconnected a false, non consente di accedere
			BLManager.Instance.IsDisconnected = false;

			// The back button stays disabled while the login runs; the network check below and the
			// background task's finally block both set it back to true.
			App.EnableBackButton = false;

			AppVariables itemDB = App.Database.GetFirstItem();
			// The stored username is used only when the row also has RememberMe exactly 1;
			// otherwise the username bound to the form is used. Example: a row with Username set
			// and RememberMe 0 leaves App.Username equal to the typed value.
			if (itemDB != null && !string.IsNullOrWhiteSpace(itemDB.Username) && itemDB.RememberMe == 1)
			{
				App.Username = itemDB.Username;
			}
			else
			{
				App.Username = loginParams.Username;
			}

			// App.PIN is copied from the row when the row has one and is left unchanged otherwise.
			if (itemDB != null && !string.IsNullOrWhiteSpace(itemDB.PIN))
			{
				App.PIN = itemDB.PIN;
			}
			// Without a network the login stops here; the form (swapped out by an automatic login)
			// and the back button are given back.
			if (!DependencyService.Get<IConnectionManager>().DetectNetwork())
			{
				// Android alerts go through the IAlert platform service and other platforms use
				// the page's DisplayAlert; every alert in this class follows the same split.
				if (Device.OS == TargetPlatform.Android)
				{
					DependencyService.Get<IAlert>().ShowAlert("Errore", "Connessione non disponibile", "OK");
				}
				else
				{
					DisplayAlert("Errore", "Connessione non disponibile", "OK");
				}
				// ForceLayout re-runs layout for the restored panel; the same pair of steps
				// appears on each error path below.
				if (this.Content != this.panelPage)
				{
					this.Content = this.panelPage;
					this.ForceLayout();
				}
				App.EnableBackButton = true;
				return;
			}

			// On an empty table, one AppVariables row with blank keys, username and ClientID is
			// saved. The later steps read and update it through GetFirstItem, and the blank
			// ClientID is what makes link register this device.
			if (App.Database.Count() == 0)
			{
				if (App.Database.Count() > 0)
				{
					App.Database.EraseAllItems();
				}

				itemDB = new AppVariables();

				itemDB.PublicKey = "";

				itemDB.PrivateKey = "";
				itemDB.Username = "";
				itemDB.ClientID = "";

				App.Database.SaveItem(itemDB);
			}

			// Returns as soon as the background task is queued, so OnLogin ends before the login
			// finishes.
			LoginAndPushFilePage(sender);
		}
		private void LoginAndPushFilePage(object sender)
		{
			// The popup stays up for the whole flow; the error branches, and the final navigation
			// on Android, dismiss it on the main thread.
			LoadingPage LoadLogin = new LoadingPage("Login e recupero lista file in corso");
			LoadLogin.IsFromLoginPage = true;
			this.ShowPopup(LoadLogin);

			// The server calls block (direct BLManager calls and .Result on tasks), so they run on
			// a pool thread. Alerts, popup changes, Content changes and navigation are posted to
			// the main thread.
			Task.Run(() =>
				 {
					 try
					 {
						 AppVariables itemDB = App.Database.GetFirstItem();

						 // When the password login fails, the same row comes back with ClientID
						 // blanked. The flow then skips both blocks below and reaches the final
						 // else branch, which only closes the popup because the failing step has
						 // already shown its alert.
						 itemDB = loginAndLink(LoadLogin, loginParams, itemDB);

						 // Runs for a device that is not remembered (blank stored username or
						 // RememberMe 0) but has a ClientID. It records the switch state in the
						 // row before the challenge.
						 if (itemDB != null && (itemDB.Username == "" || itemDB.RememberMe == 0) && !string.IsNullOrWhiteSpace(itemDB.ClientID))
							 {
								 LoginParams loginp2 = new LoginParams();
								 loginp2.Username = loginParams.Username;
								 loginp2.Password = loginParams.Password;
								 loginp2.Hostname = App.DeviceInfo;
								 if (Device.OS == TargetPlatform.Android)
								 {
									 loginp2.Platform = "ANDROID";
								 }
								 if (Device.OS == TargetPlatform.iOS)
								 {
									 loginp2.Platform = "IOS";
								 }
								 loginp2.PublicKey = DependencyService.Get<ICrypto>().ExportPEM(itemDB.PublicKey);

								 // When App.NeedStopService is set, the background service is
								 // stopped first; any exception from it is swallowed so the login
								 // goes on.
								 if (App.NeedStopService)
								 {
									 // Gestione uscita da app per intent
									 try
									 {
										 DependencyService.Get<IBackgroundService>().StopAndSerialize();
									 }
									 catch { }
								 }

								 // After a fresh password login, BLManager.Logout is awaited
								 // before the challenge below. A false result ends the flow with
								 // an error alert and restores the form.
								 if (this.isLoginOk)
								 {
									 var invalidate = BLManager.Instance.Logout().Result;
									 if (invalidate == false)
									 {
										 string MessaggioErroreAggiuntivo = "";

										 Device.BeginInvokeOnMainThread(() =>
									 {

										 this.DismissPopup(LoadLogin);

										 if (Device.OS == TargetPlatform.Android)
										 {
											 DependencyService.Get<IAlert>().ShowAlert("Errore", "Errore durante la procedura di accesso" + MessaggioErroreAggiuntivo, "OK");
										 }
										 else
										 {
											 this.DisplayAlert("Errore", "Errore durante la procedura di accesso" + MessaggioErroreAggiuntivo, "OK");
										 }
										 if (this.Content != this.panelPage)
										 {
											 this.Content = this.panelPage;
											 this.ForceLayout();
										 }
										 App.EnableBackButton = true;
									 });
										 return;
									 }
								 }

								 // The switch is read on this background thread. A saved
								 // RememberMe of 1 later lets login skip the password call.
								 itemDB.RememberMe = switchRemember.IsToggled ? 1 : 0;
								 App.Database.SaveItem(itemDB);
							 }

						 // A non-blank ClientID means the device is linked. The challenge runs
						 // when App.Retype is false (first pass or a button tap) or when the
						 // device is still not remembered.
						 if (itemDB.ClientID != "")
						 {
							 if (!App.Retype || (itemDB != null && (itemDB.Username == "" || itemDB.RememberMe == 0)))
							 {

								 if (!App.Retype)
								 {
									 // Set before the request, so a later automatic call with a
									 // remembered device skips the challenge while App keeps this
									 // value.
									 App.Retype = true;
								 }

								 // int.Parse throws on a ClientID that is not an integer; the
								 // catch below turns that into the generic login alert.
								 var challengeLoginRequestParam = new ChallengeLoginRequestParam()
								 { 
									 Username = App.Username, 
									 ClientID = int.Parse(itemDB.ClientID)
								 };

								 var resChallenge = BLManager.Instance.ClientLoginChallengeRequest(challengeLoginRequestParam);
								 // HTTP 412 means the server refuses this device. The whole local
								 // table is erased, so the next attempt starts again from a blank
								 // row, with new keys and a new link.
								 if (resChallenge.ResponseHttpStatusCode == HttpStatusCode.PreconditionFailed)
								 {
									 Device.BeginInvokeOnMainThread(() =>
								 {

									 this.DismissPopup(LoadLogin);

									 if (Device.OS == TargetPlatform.Android)
									 {
										 DependencyService.Get<IAlert>().ShowAlert("Login", "Il tuo dispositivo non è più autorizzato. Rifai la login", "OK");
										 App.CurrentPage = App.CurrentPageEnum.FilePage;

									 }
									 else
									 {
										 this.DisplayAlert("Login", "Il tuo dispositivo non è più autorizzato. Rifai la login", "OK");
									 }
									 if (this.Content != this.panelPage)
									 {
										 this.Content = this.panelPage;
										 this.ForceLayout();
									 }

									 App.Database.EraseAllItems();

									 this.Content = this.panelPage;

									 App.EnableBackButton = true;
								 });
									 return;
								 }

								 // A missing Data leaves the challenge blank, and the blank string
								 // is still signed and sent.
								 string challengeResponse = "";
								 if (resChallenge.Data != null)
								 {
									 challengeResponse = resChallenge.Data.challenge_response;
								 }

								 // The server's challenge string is signed with the stored private
								 // key by the platform ICrypto service; the ClientID is the one
								 // used in the request.
								 var challengeLoginResponseParam = new ChallengeLoginResponseParam()
								 { 
									 ClientID = challengeLoginRequestParam.ClientID,
									 Challege_Response = DependencyService.Get<ICrypto>().SignChallenge(itemDB.PrivateKey,  challengeResponse)
								 };
								 Device.BeginInvokeOnMainThread(() =>
								 {
									 LoadLogin.SetMessageLoading("Challenge in corso...");
								 });
								 // Blocks on the response task. A false result shows the failure
								 // alert and restores the form without touching the stored row.
								 var finishedChallenge = BLManager.Instance.ClientLoginChallengeResponse(challengeLoginResponseParam).Result;
								 if (finishedChallenge == false)
								 {
									 Device.BeginInvokeOnMainThread(() =>
								 {

									 this.DismissPopup(LoadLogin);

									 if (Device.OS == TargetPlatform.Android)
									 {
										 DependencyService.Get<IAlert>().ShowAlert("Accesso non riuscito", "Prova a riavviare l'applicazione o ritenta più tardi", "OK");
									 }
									 else
									 {
										 this.DisplayAlert("Accesso non riuscito", "Prova a riavviare l'applicazione o ritenta più tardi", "OK");
									 }

									 if (this.Content != this.panelPage)
									 {
										 this.Content = this.panelPage;
										 this.ForceLayout();
									 }

									 App.EnableBackButton = true;
								 });

									 return;
								 }

							 }

							 // With "Ricordami" on and no PIN yet, the flow stops at the PIN setup
							 // page; with a stored PIN it goes on to the file page below. Only
							 // Android dismisses the loading popup here.
							 if (switchRemember.IsToggled && string.IsNullOrWhiteSpace(itemDB.PIN))
							 {
								 Device.BeginInvokeOnMainThread(() =>
							 {
								 if (Device.OS == TargetPlatform.Android)
								 {
									 this.DismissPopup(LoadLogin);
								 }

								 App.EnableBackButton = true;

								 // Inside the posted action the switch state is saved again and
								 // the PIN is checked once more before the PIN setup page is
								 // shown.
								 itemDB.RememberMe = switchRemember.IsToggled ? 1 : 0;
								 App.Database.SaveItem(itemDB);

								 if (string.IsNullOrWhiteSpace(itemDB.PIN))
								 {
									 LoginManager.ShowSetPINPage();
								 }
							 });
								 return;
							 }
							 else
							 {
								 // Only a button tap saves the switch state here; an automatic
								 // login leaves the stored RememberMe as it is.
								 if (sender != null && itemDB != null)
								 {
									 itemDB.RememberMe = switchRemember.IsToggled ? 1 : 0;
									 App.Database.SaveItem(itemDB);
								 }

								 // MK is cleared first so a value from an earlier session does not
								 // stay in BLManager when the row has none. The stored value is
								 // Base64 text, and Convert.FromBase64String throws on malformed
								 // text, which lands in the catch below.
								 BLManager.Instance.MK = null;
								 if (!string.IsNullOrWhiteSpace(itemDB.MK))
								 {
									 BLManager.Instance.MK = Convert.FromBase64String(itemDB.MK);
								 }

								 App.EnableBackButton = true;
								 // On iOS the FilePage is built on this background thread and only
								 // shown on the main thread; the Android branch builds its pages
								 // inside the posted action.
								 if (Device.OS == TargetPlatform.iOS)
								 {
									 FilePage fp = new FilePage(LoginManager);
									 fp.Delegate.BLManager = BLManager.Instance;
									 Device.BeginInvokeOnMainThread(() =>
									 {
										 LoginManager.ShowFilePage(fp);
									 });
								 }

								 if (Device.OS == TargetPlatform.Android)
								 {
									 App.RefreshFileList = true;

									 // With App.NeedStopService set, the flag is reset and a
									 // "Close" message is sent through MessagingCenter instead of
									 // navigating. Its subscribers decide what follows.
									 if (App.NeedStopService)
									 {
										 App.NeedStopService = false;
										 MessagingCenter.Send<LoginPage>(this, "Close");
									 }
									 else
									 {
										 Device.BeginInvokeOnMainThread(() =>
										 {
											 // Both pages get the shared BLManager instance
											 // through their Delegate before they are shown.
											 if (!App.IsIntent)
											 {
												 FilePage fp = new FilePage(LoginManager);
												 fp.Delegate.BLManager = BLManager.Instance;
												 LoginManager.ShowFilePage(fp);
											 }
											 else
											 {
												 FolderPage fp = new FolderPage(LoginManager);
												 fp.Delegate.BLManager = BLManager.Instance;
												 LoginManager.ShowFolderPage(fp);
											 }
										 });
									 }
								 }
							 }
						 }
						 else
						 {
							 // Reached when no ClientID was obtained. The alert and the restored
							 // form come from login or link, so only the popup is closed here, and
							 // any exception from DismissPopup is ignored.
							 Device.BeginInvokeOnMainThread(() =>
							  {
								  try
								  {
									  this.DismissPopup(LoadLogin);
								  }
								  catch (Exception)
								  {
								  }
								  App.EnableBackButton = true;
							  });
						 }


				}
				catch (Exception ex)
				{
					// Any exception from the steps above ends here. App.IsDebugMode decides
					// whether the alert shows the exception message or a generic text.
					string message = string.Empty;

					Device.BeginInvokeOnMainThread(() =>
					 {
						 this.DismissPopup(LoadLogin);
                            if (App.IsDebugMode)
                            {
                                message = "Errore: " + ex.Message;
                            }
                            else
                            {
                                message = "Si è verificato un errore durante La login";
                            }
                            
						 if (Device.OS == TargetPlatform.Android)
						 {
							 DependencyService.Get<IAlert>().ShowAlert("Login", message, "Ok");
						 }
						 else
						 {
							 this.DisplayAlert("Login", message, "OK");
						 }

						 if (this.Content != this.panelPage)
						 {
							 this.Content = this.panelPage;
							 this.ForceLayout();
						 }
						 App.EnableBackButton = true;
					 });
				}
				finally
				{
					// Runs on the background thread right after the try or catch block, so the
					// back button may be enabled before the posted main-thread actions have run.
					App.EnableBackButton = true;
				}
			});
		}
		//+------------------------------------------------------+
		//| Descrizione: login                                   |
		//+------------------------------------------------------+
		private bool login(LoadingPage LoadLogin, LoginParams loginP, AppVariables itemDB)
		{
			// Returns false only when the server rejects the password login. For a remembered
			// device (RememberMe not 0) no request is made, isLoginOk stays false and true is
			// returned, so loginAndLink goes on to the key check.
			bool isNotRemember = true;

			// Reset at the start so a success from an earlier attempt does not carry over.
			this.isLoginOk = false;
			
			if (itemDB.RememberMe == 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					LoadLogin.SetMessageLoading("Login in corso...");
				});
				// Blocking call; the result carries both a success flag and the HTTP status used
				// to pick the alert below.
				var resLogin = BLManager.Instance.Login(loginP);
				if (resLogin.Result == false)
				{
					// Blanking ClientID in memory makes LoginAndPushFilePage skip the challenge
					// and the navigation. The row is not saved here.
					itemDB.ClientID = "";
					string MessaggioErroreAggiuntivo = "";
					// Status mapping: 401 is wrong credentials, 409 a login collision, 500 a
					// server that cannot be contacted now, 0, 404, 408 and 504 an unreachable
					// server, 400 a server error, and anything else unknown. Each branch also
					// restores the form and re-enables the back button.
					if (resLogin.ResponseHttpStatusCode == HttpStatusCode.Unauthorized)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Nome utente o password errati" + MessaggioErroreAggiuntivo, "Riprova");
							}
							else
							{
								this.DisplayAlert("Errore", "Nome utente o password errati" + MessaggioErroreAggiuntivo, "Riprova");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLogin.ResponseHttpStatusCode == HttpStatusCode.Conflict)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Collisione nella login" + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Collisione nella login" + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLogin.ResponseHttpStatusCode == HttpStatusCode.InternalServerError)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "In questo momento non è possibile contattare il server" + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "In questo momento non è possibile contattare il server" + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLogin.ResponseHttpStatusCode == (HttpStatusCode)0 ||
						resLogin.ResponseHttpStatusCode == HttpStatusCode.NotFound ||
						resLogin.ResponseHttpStatusCode == HttpStatusCode.RequestTimeout ||
						resLogin.ResponseHttpStatusCode == HttpStatusCode.GatewayTimeout)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Il server non è raggiungibile" + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Il server non è raggiungibile" + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLogin.ResponseHttpStatusCode == HttpStatusCode.BadRequest)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Il server ha risposto con un errore ritentare." + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Il server ha risposto con un errore ritentare." + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Errore sconosciuto. Ritentare." + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Errore sconosciuto. Ritentare." + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					return false;
				}
				// When a successful password login is for a user other than the one stored in the
				// row, that row is passed to ClearItem. Example: stored user A and typed user B.
				this.isLoginOk = true;
				if(itemDB != null && App.Username != itemDB.Username)
				{
					App.Database.ClearItem(itemDB);
				}
				isNotRemember = resLogin.Result == true;
			}
			return isNotRemember;
		}
		//+------------------------------------------------------+
		//| Descrizione: inizializzazione chiave rsa             |
		//+------------------------------------------------------+
		private AppVariables inizializeKeyRSA(LoadingPage LoadLogin, LoginParams loginP, AppVariables itemDB)
		{

			// The client-list check runs only after a fresh password login and only when both keys
			// exist. If no client id in the server list matches the stored ClientID (compared as
			// strings), the row is passed to ClearItem; a failed list request skips the check.
			if (!string.IsNullOrWhiteSpace(itemDB.PrivateKey) &&
			!string.IsNullOrWhiteSpace(itemDB.PublicKey) && this.isLoginOk)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					LoadLogin.SetMessageLoading("Verifica collegamento dispositivo...");
				});
				var clientIDOld = itemDB.ClientID;

				var resClient = BLManager.Instance.GetClientList(false);
				if (resClient.Result == true)
				{
					var IsFind = false;
					// Example: a stored ClientID "17" with server ids 5 and 17 sets IsFind, while
					// ids 5 and 9 leave it false.
					foreach(var item in resClient.Data.ClientList)
					{
						if(item.id.ToString() == clientIDOld)
						{
							IsFind = true;
						}
					}
					if(IsFind == false)
					{
						App.Database.ClearItem(itemDB);
					}
				}
			}

			// Keys are generated and the device linked only when either key is blank, as on a new
			// row. A row with both keys keeps its ClientID and skips link.
			if (string.IsNullOrWhiteSpace(itemDB.PrivateKey) || string.IsNullOrWhiteSpace(itemDB.PublicKey))
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					LoadLogin.SetMessageLoading("Inizializzazione chiavi RSA a 2048 bit, questo processo può durare alcuni minuti in base al dispositivo si prega di attendere.");
				});

				try
				{
					// GenerateRSAPair yields the public key at index 0 and the private key at
					// index 1. The pair is saved before link runs, so it is stored even if linking
					// fails.
					List<string> keyPair = DependencyService.Get<ICrypto>().GenerateRSAPair();

					itemDB.PublicKey = keyPair[0];
					itemDB.PrivateKey = keyPair[1];

					App.Database.SaveItem(itemDB);

					// Exceptions from generation, saving or link are caught below: an alert is
					// shown and the row is still returned, and LoginAndPushFilePage continues with
					// it.
					itemDB = link(LoadLogin, loginP, itemDB);
				}
				catch (Exception ex)
				{
					string message = string.Empty;

					Device.BeginInvokeOnMainThread(() =>
					{
						this.DismissPopup(LoadLogin);
						if (App.IsDebugMode)
						{
							message = "Errore: " + ex.Message;
						}
						else
						{
							message = "Si è verificato un errore durante inizializzazione chiavi";
						}

						if (this.Content != this.panelPage)
						{
							this.Content = this.panelPage;
							this.ForceLayout();
						}

						if (Device.OS == TargetPlatform.Android)
						{
							DependencyService.Get<IAlert>().ShowAlert("Chiavi RSA", message, "Ok");
						}
						else
						{
							this.DisplayAlert("Chiavi RSA", message, "Ok");
						}
					});
				}
			}
			return itemDB;
		}
		//+------------------------------------------------------+
		//| Descrizione: linking client con serve                |
		//+------------------------------------------------------+
		private AppVariables link(LoadingPage LoadLogin, LoginParams loginP, AppVariables itemDB)
		{
			// Linking happens only for a row with a blank ClientID; any other row is returned
			// unchanged.
			if (itemDB != null && itemDB.ClientID == "")
			{
				// Hostname, platform and the PEM form of the public key are written into the
				// LoginParams passed in, which in the shown call path is the object the form is
				// bound to. Platform stays unset on other systems.
				loginP.Hostname = App.DeviceInfo;

				if (Device.OS == TargetPlatform.Android)
				{
					loginP.Platform = "ANDROID";
				}
				if (Device.OS == TargetPlatform.iOS)
				{
					loginP.Platform = "IOS";
				}
    
				Device.BeginInvokeOnMainThread(() =>
				{
					LoadLogin.SetMessageLoading("Collegamento dispositivo...");
				});

				loginP.PublicKey = DependencyService.Get<ICrypto>().ExportPEM(itemDB.PublicKey);

				// Blocking call. On success the server's Client_Id becomes the stored ClientID,
				// the username is taken from the form's loginParams, and the row is saved.
				var resLink = BLManager.Instance.Link(loginP);

				if (resLink.Result == true)  //Login ok
				{

					itemDB.ClientID = resLink.Data.Client_Id.ToString();
					itemDB.Username = loginParams.Username;
					App.Database.SaveItem(itemDB);

				}
				else
				{
					// On failure ClientID stays blank, so LoginAndPushFilePage only closes the
					// popup after the alert shown here. HTTP 412 reports the device limit, and the
					// other codes map as in login.
					string MessaggioErroreAggiuntivo = "";
					if (resLink.ResponseHttpStatusCode == HttpStatusCode.PreconditionFailed)  // PreconditionFailed sarebbe SelectDevices
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);
							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Si è raggiunto il numero massimo di dispositivi collegabili. Scollegarne uno dal client web." + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Si è raggiunto il numero massimo di dispositivi collegabili. Scollegarne uno dal client web." + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLink.ResponseHttpStatusCode == HttpStatusCode.Conflict)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);
							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Collisione nella login" + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Collisione nella login" + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLink.ResponseHttpStatusCode == HttpStatusCode.InternalServerError)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "In questo momento non è possibile contattare il server" + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "In questo momento non è possibile contattare il server" + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLink.ResponseHttpStatusCode == HttpStatusCode.BadRequest)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Il server ha risposto con un errore ritentare." + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Il server ha risposto con un errore ritentare." + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else if (resLink.ResponseHttpStatusCode == (HttpStatusCode)0 ||
							resLink.ResponseHttpStatusCode == HttpStatusCode.NotFound ||   
							resLink.ResponseHttpStatusCode == HttpStatusCode.RequestTimeout ||  
							resLink.ResponseHttpStatusCode == HttpStatusCode.GatewayTimeout) // Request Timeout
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);
							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Il server non è raggiungibile" + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Il server non è raggiungibile" + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}
					else{ // altri 
						Device.BeginInvokeOnMainThread(() =>
						{
							this.DismissPopup(LoadLogin);

							if (Device.OS == TargetPlatform.Android)
							{
								DependencyService.Get<IAlert>().ShowAlert("Errore", "Errore sconosciuto. Ritentare." + MessaggioErroreAggiuntivo, "OK");
							}
							else
							{
								this.DisplayAlert("Errore", "Errore sconosciuto. Ritentare." + MessaggioErroreAggiuntivo, "OK");
							}

							if (this.Content != this.panelPage)
							{
								this.Content = this.panelPage;
								this.ForceLayout();
							}
							App.EnableBackButton = true;
						});
					}

				}

			}

			return itemDB;
		
		}
		//+------------------------------------------------------+
		//| Descrizione: consente la connessione e inizializ     |
		//| del client al server                                 |
		//+------------------------------------------------------+
		private AppVariables loginAndLink(LoadingPage LoadLogin, LoginParams loginP, AppVariables itemDB)
		{
			// Keys and linking are handled only when login did not report a server rejection;
			// after a rejection the row comes back with ClientID already blanked by login.
			if(login(LoadLogin, loginP, itemDB))
			{
				itemDB = inizializeKeyRSA(LoadLogin, loginP, itemDB);
			}	
			return itemDB;
		}
	}
}
