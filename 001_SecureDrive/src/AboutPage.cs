/*
 * Builds an information page with the app icon, a version label and a button whose text is the web
 * login address formed from BLManager.Instance.BaseURL; tapping the button passes that same
 * address to Device.OpenUri. The constructor also records AboutPage in the shared App.CurrentPage
 * tracker as soon as the page is created.
 */
using System;
using Xamarin.Forms;
using SecureDrive.BL.Manager;

namespace SecureDrive
{
    public class AboutPage : ContentPage
    {

        public AboutPage()
        {
            Title = "Informazioni";
            App.CurrentPage = App.CurrentPageEnum.AboutPage;

            var icon = new Image { Source = "SecureDrive.png" };

            var label = new Label()
            {
                FontSize = Device.OnPlatform<double>(Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Device.GetNamedSize(NamedSize.Medium, typeof(Label))),
                HorizontalOptions = LayoutOptions.Center
            };

            label.Text = "Versione " + "1.4";

            var lbllink = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("0059A1"),
                FontSize = Device.OnPlatform<double>(Device.GetNamedSize(NamedSize.Medium, typeof(Button)), Device.GetNamedSize(NamedSize.Medium, typeof(Button)), Device.GetNamedSize(NamedSize.Medium, typeof(Button))),
            };

            // The login route is appended directly after BaseURL, so BaseURL must end with a slash
            // for the route to form a separate path segment.
            lbllink.Text = String.Format("{0}app/#/login", BLManager.Instance.BaseURL);
            lbllink.Clicked += lbllink_Clicked;

            var addressLayout = new StackLayout
            {
                Padding = new Thickness(15),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    lbllink
                },
            };

            var layout = new StackLayout
            {
                Padding = new Thickness(15, 50),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    icon,
                    label,
                    addressLayout,
                },
            };

            Content = layout;
        }

        private void lbllink_Clicked(object sender, EventArgs e)
        {
            // Rebuilds the address from BaseURL instead of reading the button text. If the result
            // is not an absolute URI, the Uri constructor throws here.
            Device.OpenUri(new Uri(String.Format("{0}app/#/login", BLManager.Instance.BaseURL)));
        }
    }
}
