/*
 * Declares popup control, and ShowPopUp's defaults let callers omit the title and the page.
 */
using Xamarin.Forms;

namespace SecureDrive
{
    public interface IPopUpService
    {
        void ShowPopUp(string title = "", ContentPage page = null);

        void DismissPopUp();

        void SetMessageLoading(string messageLoading);
    }
}
