/*
 * Registered as the IAlert dependency, it shows a native Android dialog with a title, a message
 * and one button labelled with Cancel. Nothing is shown until CurrentContext is set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(SecureDrive.Droid.Alert_Android))]
namespace SecureDrive.Droid
{
    public class Alert_Android : IAlert
    {
        public static FormsApplicationActivity CurrentContext;

        public void ShowAlert(string Title, string Message, string Cancel)
        {
            if (CurrentContext != null)
            {
                var alert = new Android.App.AlertDialog.Builder(CurrentContext);
                alert.SetTitle(Title);
                alert.SetMessage(Message);

                // The empty handler only lets the button close the dialog.
                alert.SetPositiveButton(Cancel, (senderAlert, args) => { });

                // Show is posted to the main thread, so ShowAlert can be called from background
                // work.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(
                                                                        () =>
                                                                        {
                                                                            alert.Show();
                                                                        }
                                                            );
            }
        }
    }
}
