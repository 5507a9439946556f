/*
 * A settings page with one table section. The section holds a "Salva password" switch and a
 * "Modifica Password" row that opens ChangePasswordTopSecretPage on the navigation stack.
 */
using Xamarin.Forms;

namespace SecureDrive
{
	public class TopSecretPage : ContentPage
	{
        public TopSecretPage()
		{
            // The marker is set in the constructor, so it changes when the page is built, not when
            // it appears.
            App.CurrentPage = App.CurrentPageEnum.SecureVaultFromDettagli;

            TableView tableView = new TableView
            {
                Intent = TableIntent.Settings
            };

            TableRoot root = new TableRoot();
            TableSection section = new TableSection();
            tableView.Root = root;
            root.Add(section);

            // Toggle switch to enable/disable password saving
            SettingsSwitchCell cellSwitchChangePassword = new SettingsSwitchCell
            {
                Text = "Salva password"
            };
            section.Add(cellSwitchChangePassword);

            TextCell cellModificaPassword = new TextCell();
            cellModificaPassword.Text = "Modifica Password";
            cellModificaPassword.Tapped += (sender, e) =>
            {
                // The push is started but not awaited, so the tap handler returns at once.
                Navigation.PushAsync(new ChangePasswordTopSecretPage());
            };
            section.Add(cellModificaPassword);

            // The table sits in a padded vertical stack that fills the page height.
            StackLayout outer = new StackLayout();
			outer.Padding = 10;
			outer.VerticalOptions = LayoutOptions.FillAndExpand;
			outer.Orientation = StackOrientation.Vertical;
			outer.Children.Add(tableView);     
			this.Content = outer;
		}			
	}
}
