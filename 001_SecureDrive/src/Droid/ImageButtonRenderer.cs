/*
 * Registers a renderer for the shared ImageButton control. On first attachment it casts the native
 * Control to an Android ImageButton into a local, and it otherwise keeps the default rendering.
 */
using SecureDrive.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SecureDrive.Controls.ImageButton), typeof(SecureDrive.Droid.ImageButtonRenderer))]
namespace SecureDrive.Droid
{
    public class ImageButtonRenderer : ViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                var menuBtn = (Android.Widget.ImageButton)Control;
            }
        }
    }
}
