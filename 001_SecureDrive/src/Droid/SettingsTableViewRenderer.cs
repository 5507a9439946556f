/*
 * Renders SettingsTableView as the standard Android table view, but without row dividers.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Android.Graphics;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Android.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SecureDrive.SettingsTableView), typeof(SecureDrive.Droid.SettingsTableViewRenderer))]
namespace SecureDrive.Droid
{
    public class SettingsTableViewRenderer : TableViewRenderer
    {

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            base.OnElementChanged(e);

            // Runs after the base call has set up the native list view in Control; a height of
            // zero removes the lines between rows.
            Control.DividerHeight = 0; // this value change the divider height to 0.                    
        }


    }
}
