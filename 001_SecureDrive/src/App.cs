/*
 * Holds application-wide static state that pages read and write: the current and previous screen,
 * navigation flags, the user name, PIN, passphrase, pending uploads and the selected file. Page
 * factories wrap pages in a NavigationPage and tint its bar on iOS. The login helpers remember the
 * manager they are given, and the database is created lazily. Two helpers run a delegate on a
 * worker thread, one with a loading popup and one without. Both discard any exception the delegate
 * throws and invoke the callback once the work has ended.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SecureDrive.Data;
using SecureDrive.Extensions;
using SecureDrive.Model.FileList;
using Xamarin.Forms;

namespace SecureDrive
{
	public class App : Application
	{
		/// <summary>
		/// Pages in this code write their own entry into CurrentPage from their constructors. For
		/// example, AboutPage writes AboutPage, and ClientListPage writes Client or Session
		/// depending on its flag.
		/// </summary>
		public enum CurrentPageEnum
		{
            AboutPage,
            BrowserPage,
            Camera,
            Carica,
            ChangePassword,
            Client,
            Session,
            Condivisioni,
            Condividi,
            CondividiFromDettagli,
            CreaFolder,
            Dettagli,
            FilePage,
            FolderPage,
            MySecureDrive,
            InviaFileFromDettagli,
            PinPage,
            Passphrase,
            Settings,
            SecureVaultFromDettagli,
            SpostaFromDettagli,
            Sposta
        }

		public static bool IsDebugMode = false;
		public static string FolderSecure = "SecureVault";
		public static string FolderSecureSync = "SecureSync";
        public static bool NeedStopService = false;
        public static bool FromDetail = false;
        public static bool RefreshFileList = true;

        private static CurrentPageEnum _currentPage = CurrentPageEnum.FilePage;
        public static CurrentPageEnum CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                _currentPage = value;
            }
        }

        public static bool EnableBackButton { get; set; }
        public static CurrentPageEnum OldPage;

        public static bool Retype { get; set; }

        public static bool IsIntent { get; set; }

        public static List<KeyValuePair<string, byte[]>> FilesToUpload { get; set; }

        public static File CurrentFile { get; set; }

        #region PIN Properties

        public static string PIN { get; set; } = null;

        #endregion

        #region Passphrase Properties
        public static string Passphrase { get; set; } = null;
        #endregion

        public static string DeviceInfo { get; set; }
        public static string Username { get; set; }

        #region Login

        /// <summary>
        /// Both login helpers overwrite this field, so it always holds the manager from the most
        /// recent call to either one.
        /// </summary>
        private static ILoginManager loginManager;

        public static Page GetLoginPage(ILoginManager ilm)
        {
            loginManager = ilm;
            return new LoginPage(ilm);
        }

        public static void ShowLoginPage(ILoginManager lm)
        {
            loginManager = lm;
            loginManager.ShowLoginPage();
        }
        #endregion

        #region DB
        static SecureDriveDatabase database;
        /// <summary>
        /// The database is built on the first read and that same instance is returned on every
        /// later read.
        /// </summary>
        public static SecureDriveDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new SecureDriveDatabase();
                }

                return database;
            }
        }
        #endregion

        /// <summary>
        /// GetFilePage, GetFolderPage, GetRequestPassphrase and GetSetPassphrase share one pattern:
        /// wrap the page in a NavigationPage and, on iOS only, set white bar text on a blue bar.
        /// Other platforms keep the default bar colours.
        /// </summary>
        public static Page GetFilePage(FilePage fp)
        {
            var navPage = new NavigationPage(fp);

            if (Device.OS == TargetPlatform.iOS)
            {
                navPage.BarTextColor = Color.White;
                navPage.BarBackgroundColor = Color.FromRgb(31, 104, 171);
            }

            return navPage;
        }

        public static Page GetFolderPage(FolderPage fp)
        {
            var navPage = new NavigationPage(fp);

            if (Device.OS == TargetPlatform.iOS)
            {
                navPage.BarTextColor = Color.White;
                navPage.BarBackgroundColor = Color.FromRgb(31, 104, 171);
            }

            return navPage;
        }

        public static Page GetRequestPassphrase()
        {
            var navPage = new NavigationPage(new RequestPassphrase());

            if (Device.OS == TargetPlatform.iOS)
            {
                navPage.BarTextColor = Color.White;
                navPage.BarBackgroundColor = Color.FromRgb(31, 104, 171);
            }

            return navPage;
        }

        public static Page GetSetPassphrase()
        {
            var navPage = new NavigationPage(new SetPassphrase(false));

            if (Device.OS == TargetPlatform.iOS)
            {
                navPage.BarTextColor = Color.White;
                navPage.BarBackgroundColor = Color.FromRgb(31, 104, 171);
            }

            return navPage;
        }

        /// <summary>
        /// Unlike the other factories, this one returns the page with no NavigationPage wrapper.
        /// </summary>
        public static Page GetClientListPage(bool isClientList)
        {
            return new ClientListPage(isClientList);
        }

        public delegate void asyncFunction();

        public delegate void callbackFunctionOnMainThread();

        /// <summary>
        /// Shows the popup on the given page first, then runs asyncFunction on a thread-pool
        /// thread. It dismisses the popup through the main thread whether or not the work threw.
        /// The callback runs after the worker task completes, with no indication of whether the
        /// work failed.
        /// </summary>
        public static async Task LoadModalWithMessage(ContentPage page, string message, asyncFunction asyncFunction, callbackFunctionOnMainThread callback)
		{
			var loadinPage = new LoadingPage(message);
			page.ShowPopup(loadinPage);

			await Task.Run(() =>
			{
				try
				{
                    if (asyncFunction != null)
                        asyncFunction.Invoke();

                    // This blocking delay runs only on the success path. It keeps the popup up for
                    // at least 200 ms after the work finishes before the dismissal is queued.
                    Task.Delay(200).Wait();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Any exception from DismissPopup is discarded, so a failed dismissal
                        // never reaches the caller.
                        try
                        {
                            page.DismissPopup(loadinPage);
                        }
                        catch { }
                    });					
				}
				catch
				{

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            page.DismissPopup(loadinPage);
                        }
                        catch { }
                    });
				}
			}
			);

			if(callback != null)
				callback.Invoke();
        }

        /// <summary>
        /// Same flow as LoadModalWithMessage but with no popup and no delay. Exceptions from
        /// asyncFunction are swallowed, so the callback runs even when the work failed.
        /// </summary>
        public static async Task LoadAsyncData(asyncFunction asyncFunction, callbackFunctionOnMainThread callback)
		{
			await Task.Run(() =>
			{
				try
				{
					if(asyncFunction != null)
						asyncFunction.Invoke();
				}
				catch
				{

				}
			}
			);

			if (callback != null)
				callback.Invoke();
        }
    }
}
