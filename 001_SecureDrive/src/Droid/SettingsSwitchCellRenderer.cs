/*
 * Renders SettingsSwitchCell as the standard Android switch cell with its image hidden.
 */
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Android.Graphics;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

[assembly: Xamarin.Forms.ExportCell(typeof(SecureDrive.SettingsSwitchCell), typeof(SecureDrive.Droid.SettingsSwitchCellRenderer))]
namespace SecureDrive.Droid
{
    public class SettingsSwitchCellRenderer : SwitchCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // The cast to SwitchCellView gives access to SetImageVisible; if the base returns any
            // other view type, the cast gives null.
            var view = base.GetCellCore(item, convertView, parent, context) as SwitchCellView;
            view.SetImageVisible(false);
            return view;
        }
    }
}
