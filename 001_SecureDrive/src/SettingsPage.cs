/*
 * Builds a settings screen as a table with account navigation cells, a "Salva password" switch and
 * support/about links. The switch mirrors the first database record: it is on when RememberMe is
 * above zero and a PIN is stored. Switching it on with no stored PIN opens SetPINPage in
 * first-pass mode without a login manager. Switching it off clears the stored PIN and RememberMe.
 * While the page is visible, a "Refresh" message re-reads the record and can turn the switch back
 * on.
 */
using System;

using Xamarin.Forms;
using SecureDrive.Models;
using SecureDrive.BL.Manager;

namespace SecureDrive
{
	public class SettingsTableView:TableView
	{
		public SettingsTableView()
		{
		}
	}
	public class SettingsSwitchCell:SwitchCell
	{
		public SettingsSwitchCell()
		{
		}
	}
	public class SettingPage : ContentPage
	{
		public ILoginManager LoginManager{ get; private set;}
		Action<string> refresh;
		public SettingPage (ILoginManager ilm)
		{
			LoginManager = ilm;
			var tableView = new SettingsTableView () { Intent = TableIntent.Data};

			this.Title = "Impostazioni";


			var clienttable = new TextCell {TextColor=Color.Black, Text = "Client autorizzati",IsEnabled=false, Command=new Command(async()=>{
					Navigation.PushAsync(new ClientListPage(true));
				}) };
			var sessiontables = new TextCell {TextColor=Color.Black, Text = "Elenco Sessioni",IsEnabled=false, Command=new Command(async()=>{
					Navigation.PushAsync(new ClientListPage(false));
				}) };
			var changepassword = new TextCell {TextColor=Color.Black, Text = "Modifica Password", Command=new Command(async()=>{
					Navigation.PushAsync(new ChangePasswordPage());
				}) };
			var app = new TitleCell {IsEnabled=false};
			if (Device.OS == TargetPlatform.iOS) {
				var applabel= new Label { Text = "UTILIZZO", BackgroundColor = Color.FromRgb (231, 231, 231) };
				var appLayout= new StackLayout { Padding = new Thickness (20,10,0,0) };

				appLayout.Children.Add (applabel);
				appLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
				appLayout.VerticalOptions= LayoutOptions.FillAndExpand;
				appLayout.BackgroundColor =Color.FromRgb(231,231,231);
				app.View = appLayout;
			} else {
				app.Text = "UTILIZZO";
			}
			var SalvaPassword = new SettingsSwitchCell () { Text = "Salva password" };
			var appvar = App.Database.GetFirstItem ();
			// The initial state is set before OnChanged is attached, so it does not trigger a
			// save.
			if (appvar != null && appvar.RememberMe > 0 && !string.IsNullOrWhiteSpace (appvar.PIN)) {
				SalvaPassword.On = true;
			}
			SalvaPassword.OnChanged += SalvaPassword_OnChanged;


			var altro = new TitleCell { IsEnabled=false};
			if (Device.OS == TargetPlatform.iOS) {
				var altrolb= new Label { Text = "ALTRO", BackgroundColor = Color.FromRgb (231, 231, 231) };
				var altroLayout= new StackLayout { Padding = new Thickness (20,10,0,0) };

				altroLayout.Children.Add (altrolb);
				altroLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
				altroLayout.VerticalOptions= LayoutOptions.FillAndExpand;
				altroLayout.BackgroundColor =Color.FromRgb(231,231,231);
				altro.View = altroLayout;
			} else {
				altro.Text = "ALTRO";
			}


			var feedback = new TextCell { TextColor=Color.Black,Text = "Supporto / Feedback",IsEnabled=false, Command = new Command(async()=> {
					Device.OpenUri(new Uri(BLManager.Instance.BaseURL));
				}) };
			var about = new TextCell { TextColor=Color.Black,Text = "Informazioni su...",Command=new Command(async ()=>{
					Navigation.PushAsync(new AboutPage());
				})};

			var root = new TableRoot();


			var headersection = new TableSection ();
			headersection.Add(clienttable);
			headersection.Add (sessiontables);
			headersection.Add (changepassword);
			root.Add (headersection);
			// The switch is the only cell in the "UTILIZZO" section.
			var applicationSection = new TableSection ("UTILIZZO"){SalvaPassword};
			root.Add (applicationSection);


			var othersection = new TableSection ("ALTRO") { feedback, about };
			root.Add (othersection);

			tableView.Root = root;



			var layoutReal = new StackLayout { Padding = 10d, VerticalOptions = LayoutOptions.FillAndExpand , Orientation = StackOrientation.Vertical};
			layoutReal.Children.Add ( tableView);

			// On iOS the table fills the page edge to edge; on other platforms it keeps the
			// 10-unit padding.
			if (Device.OS == TargetPlatform.iOS) {
				layoutReal.Padding = 0d;
			}
			layoutReal.BackgroundColor = Color.FromHex ("E0E0E0");
			// Refresh runs on the UI thread and only ever turns the switch on, never off; it also
			// enables the back button.
			refresh = (p) => {
				Device.BeginInvokeOnMainThread (() => {

					appvar = App.Database.GetFirstItem ();
					App.EnableBackButton = true;

					if (appvar != null && appvar.RememberMe > 0 && !string.IsNullOrWhiteSpace (appvar.PIN)) {
						SalvaPassword.On = true;
					}

				});

			};
			Content = layoutReal;

		}
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// The string "Settings" is the subscriber key, so OnDisappearing must unsubscribe with
			// the same key.
			MessagingCenter.Subscribe<string> ("Settings", "Refresh", refresh);
		}
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			MessagingCenter.Unsubscribe<string> ("Settings", "Refresh");
		}
		/// <summary>
		/// Whatever the new value, the first record is saved at the end.
		/// </summary>
		void SalvaPassword_OnChanged (object sender, ToggledEventArgs e)
		{
			var appvar = App.Database.GetFirstItem ();
			if (e.Value) {
				// If a PIN is already stored, switching on just saves the record unchanged; the
				// PIN page only opens when none exists.
				if (String.IsNullOrWhiteSpace (appvar.PIN)) {
					this.Navigation.PushAsync (new SetPINPage (null,false),false);
				}
			} else {
                
				// Switching off clears both fields, so the startup check used here reads the
				// switch as off next time.
				appvar.PIN = string.Empty;
			    appvar.RememberMe = 0;
            }
            App.Database.SaveItem(appvar);
        }
	}
}
