/*
 * Renders the PIN-request page with the standard page renderer. OnElementChanged only calls the
 * base, so the page gets no Android-specific changes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SecureDrive.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SecureDrive.RequestPINPage), typeof(SecureDrive.Droid.RequestPINPageRenderer))]
namespace SecureDrive.Droid
{
    public class RequestPINPageRenderer : PageRenderer
    {          
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
        }
    }
}
