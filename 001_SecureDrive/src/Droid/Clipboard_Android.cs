/*
 * Copies text to MainActivity's clipboard as a plain-text clip labelled SecureDrive Link; returns
 * false when any exception is thrown, true otherwise.
 */
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(SecureDrive.Droid.Clipboard_Android))]
namespace SecureDrive.Droid
{
    public class Clipboard_Android : IClipboard
    {
        public bool CopyToClipboard(string text)
        {
            bool retVal = true;
            try
            {
                var clipboardData = ClipData.NewPlainText("SecureDrive Link", text);
                MainActivity.Instance.Clipboard.PrimaryClip = clipboardData;
            }
            catch (System.Exception)
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
