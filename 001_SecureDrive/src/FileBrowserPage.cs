/*
 * Declares an empty ContentPage with no content or behaviour of its own.
 */
namespace SecureDrive
{
	using Xamarin.Forms;
    using SecureDrive.Model.Enum;

    public class FileBrowserPage : ContentPage
    {
        public FileBrowserPage()
        {
        }
    }   
}
