/*
 * Supplies a dark, partly transparent full-screen page with a message label above a spinning
 * activity indicator. LinkSharingPage shows it as a popup while a share is being created. The
 * label text can be changed while it is visible through SetMessageLoading and read back through
 * GetMessageLoading.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;

using SecureDrive.Model;
using SecureDrive.Extensions;
using SecureDrive.Controls;
using SecureDrive.Model.FileList;
using SecureDrive.BL.Manager;
using SecureDrive.Api;





namespace SecureDrive
{
    public class LoadingPage : ContentPage
    {
        #region private properties
        Label lblLoading;

        public bool IsFromLoginPage { get; set; }
        #endregion

        #region constructors
        public LoadingPage(string TestoLoading)
        {

            lblLoading = new Label
            {
                Text = TestoLoading,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Font = Font.OfSize("micro", NamedSize.Medium),
                TextColor = Color.White,
            };

            // The int overload of FromRgba takes 0–255 components, so alpha 200 lets the page
            // underneath show faintly through.
            BackgroundColor = Color.FromRgba(28, 28, 28, 200);
            StackLayout layoutStruttura = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 30,
                Children = { lblLoading, new ActivityIndicator { IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Color = Color.White } }
            };

            Content = layoutStruttura;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Updates this page's label and, on Android only, also passes the text to the
        /// IPopUpService implementation.
        /// </summary>
        public void SetMessageLoading(string messageLoading)
        {
            //Permette di modificare il testo del caricamento in sync
            lblLoading.Text = messageLoading;

            if (Device.OS == TargetPlatform.Android)
            {
                DependencyService.Get<IPopUpService>().SetMessageLoading(messageLoading);
            }
        }
        /// <summary>
        /// Returns the label text, which is the constructor argument until SetMessageLoading
        /// changes it.
        /// </summary>
        public string GetMessageLoading()
        {
            return lblLoading.Text;
        }
        #endregion
    }
}
