/*
 * Declares navigation calls; only two of them receive a page object from the caller.
 */
namespace SecureDrive
{
    public interface ILoginManager
    {
        void ShowFilePage(FilePage fp);

        void ShowFolderPage(FolderPage fp);

        void ShowLoginPage();

        void ShowBrowserFilePage();
        void ShowSetPINPage();
        void ShowRequestPINPage();
    }
}
