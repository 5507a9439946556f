/*
 * Hosts the file list screen and carries out the actions its cells and child pages ask for.
 * FilePage subscribes to messaging-center messages from the detail, sharing and passphrase pages.
 * Each message becomes a main-thread call on its FileCellDelegate. FileCellDelegate keeps the
 * hosting page and works through it: it pushes and pops pages on its navigation stack, shows
 * popups that close on a DismissPopup message, and runs downloads, uploads and public-share
 * requests through BLManager.Instance on worker threads. Static flags on App, DetailPage and
 * SharingPageDetail are set around these navigations, and back navigation is turned off while a
 * loading popup is shown.
 */
namespace SecureDrive
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Threading.Tasks;
    using SecureDrive.BL.Manager;
    using Xamarin.Forms;
    using SecureDrive.Api.Interfaces;
    using SecureDrive.Model.FileList;
    using SecureDrive.BL.Interfaces;
    using SecureDrive.Model.PublicShareEntity;
    using SecureDrive.Model.Enum;
    using SecureDrive.Extensions;

    /// <summary>
    /// File browser page
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    public class FilePage : ContentPage
    {
        /// <summary>
        /// Assigned at the end of the constructor; the message handlers read it only when they run,
        /// not when they are subscribed.
        /// </summary>
        public IFileCellDelegate Delegate { get; private set; }
        /// <summary>
        /// Every subscription uses this page as subscriber, and every handler moves its work onto
        /// the main thread with Device.BeginInvokeOnMainThread before it touches navigation.
        /// </summary>
        public FilePage(ILoginManager loginManager)
        {
            MessagingCenter.Subscribe<string>(this, "CloseDetail", (p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The flag and App.CurrentPage are updated before CloseDetailPage clears the
                    // detail lock and pops the page.
                    Delegate.ActionBarComplete = true;
                    App.CurrentPage = App.CurrentPageEnum.FilePage;
                    Delegate.CloseDetailPage();
                });
            });

            MessagingCenter.Subscribe<File>(this, "OpenSharingPage", (p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A null delegate and hideUIUpdate true are passed, so a share that is still
                    // active opens SharingPageUpdate with hideUIUpdate set.
                    Delegate.OpenSharingPage(p, null, true);
                });
            });

            MessagingCenter.Subscribe<SetPassphrase>(this, "SetPassphrase_true", async (page) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Opens SetPassphrase in confirm mode, with true as its constructor argument.
                    Delegate.ShowConfirmPassphrase();
                });
            });

            MessagingCenter.Subscribe<SetPassphrase>(this, "SetPassphrase_RequestPassphrase", async (page) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // adesso chiudo il set passphrase e poi apro la vecchia passphrase
                    Delegate.PopAsync();
                    // The pop is not awaited, so this pause lets the page come off the stack
                    // before the next push; the main thread keeps running meanwhile.
                    await Task.Delay(400);
                    Delegate.ShowRequestPassphrase();
                });
            });

            // Created last; the LoginManager set here is the one SettingsClick hands to
            // SettingPage.
            Delegate = new FileCellDelegate(this);
            Delegate.LoginManager = loginManager;
        }
    }

    /// <summary>
    /// Carries out file actions against the ContentPage given to the constructor, using that page's
    /// Navigation stack, alerts and popup helpers.
    /// </summary>
    public class FileCellDelegate : IFileCellDelegate
    {
        /// <summary>
        /// The hosting page, set once in the constructor and used for every push, pop, alert and
        /// popup.
        /// </summary>
        ContentPage Page { get; }

        /// <summary>
        /// Rebuilt by SendEmailAttachmentsButtonClick to hold only the files whose download was
        /// saved.
        /// </summary>
        public List<File> listFile { get; set; }

        /// <summary>
        /// Set to true by the CloseDetail message handler on FilePage.
        /// </summary>
        public bool ActionBarComplete { get; set; }

        public ILoginManager LoginManager { get; set; }

        public SecureDrive.BL.Manager.BLManager BLManager { get; set; }

        public FileCellDelegate(ContentPage page)
        {
            this.Page = page;
        }

        public void EliminaButtonClick(File item)
        {
            // The popup gets only the item's key, with a fixed title and prompt.
            var deletePage = new DeletePage(item.key, "Elimina", "Sei sicuro di voler eliminare l'elemento selezionato?");
            // The dismiss handler is registered before the popup is shown, so a DismissPopup
            // message sent from it is already subscribed.
            registerDismissPopup(deletePage);

            this.Page.ShowPopup(deletePage);
        }

        public void RinominaButtonClick(File item)
        {
            var popup = new RenamePage(item);
            registerDismissPopup(popup);

            this.Page.ShowPopup(popup);
        }

        /// <summary>
        /// Subscribes this delegate to the next DismissPopup message. When it arrives, the captured
        /// popup is dismissed on the main thread and the subscription is removed, so one message
        /// closes exactly the popup registered here. The sender does not need to identify which
        /// popup to close.
        /// </summary>
        private void registerDismissPopup(ContentPage popup)
        {
            MessagingCenter.Subscribe<Page>(this, "DismissPopup", (Page p) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Page.DismissPopup(popup);
                    MessagingCenter.Unsubscribe<Page>(this, "DismissPopup");
                });
            });
        }

        public void SpostaButtonClick(File item)
        {
            // serve per il file browser, chi ha aperto il cartellapage
            App.FromDetail = false;
            Page.Navigation.PushAsync(new FolderPage(item, TypeActionFolder.Move));
        }

        public void FirmaButtonClick(File item)
        {
            Page.DisplayAlert("Alert", "Firma Clicked!", "OK");
        }

        public void CondividiButtonClick(File item)
        {
            // The marker is set before the push, so it already reads Condividi while
            // LinkSharingPage is built.
            App.CurrentPage = App.CurrentPageEnum.Condividi;
            Page.Navigation.PushAsync(new LinkSharingPage(item));
        }

        public void OpenDetailPage(File item, IFileCellDelegate fileCellDelegate)
        {
            // Paired with CloseDetailPage, which clears the lock before popping.
            DetailPage.IsLocked = true;
            Page.Navigation.PushAsync(new DetailPage(item, fileCellDelegate));
        }

        public void OpenSharingPage(File item, IFileCellDelegate fileCellDelegate, bool hideUIUpdate = false)
        {
            // The lock is set on both branches, including the one that pushes SharingPageUpdate.
            SharingPageDetail.IsLocked = true;

            // Expired, deleted and modified links get the read-only detail page; every other
            // status gets the update page.
            if ((item.SharingStatus == FileSharingStatusEnum.EXPIRED) || (item.SharingStatus == FileSharingStatusEnum.DELETED) || (item.SharingStatus == FileSharingStatusEnum.MODIFIED))
            {
                // expired o revoked
                Page.Navigation.PushAsync(new SharingPageDetail(item, fileCellDelegate));
                return;
            }
            else
            {
                // active
                SharingPageUpdate page = new SharingPageUpdate(item, hideUIUpdate, null);
                // The update page gets a null shared key here, unlike OpenSharingPageUpdate, which
                // passes one in.
                Page.Navigation.PushAsync(page);
                return;
            }
        }
        
        /// <summary>
        /// Pushes the update page directly with hideUIUpdate false and the given shared_enc_dek,
        /// without the status check that OpenSharingPage makes.
        /// </summary>
        public void OpenSharingPageUpdate(File item, string shared_enc_dek)
        {
            Page.Navigation.PushAsync(new SharingPageUpdate(item, false, shared_enc_dek));
        }

        public void CloseDetailPage()
        {
            DetailPage.IsLocked = false;
            // The pop is not awaited, so the lock is already false when it starts.
            Page.Navigation.PopAsync();
        }

        public void SettingsClick()
        {
            Page.Navigation.PushAsync(new SettingPage(LoginManager));
        }

        public void CreateFolderClick(string folderLevel)
        {
            // folderLevel goes to the popup unchanged, along with a fixed title and an empty
            // string.
            var popup = new NewFolderPage(folderLevel, "Crea nuova cartella", string.Empty);
            registerDismissPopup(popup);

            this.Page.ShowPopup(popup);
        }

        /// <summary>
        /// async void: callers cannot await it or learn when it has finished. Both calls run on a
        /// worker thread, and the file is handed to OperationList before the background service is
        /// asked to process its queue.
        /// </summary>
        public async void UploadClick(string folder, string filename, byte[] bytes)
        {
            await Task.Run(() =>
            {
                // Path.Combine joins with the platform separator: folder "docs" and filename
                // "a.txt" give "docs/a.txt" where that separator is a slash; a rooted filename
                // replaces the folder.
                BL.Manager.BLManager.Instance.OperationList.UploadFile(System.IO.Path.Combine(folder, filename), bytes);
                DependencyService.Get<IBackgroundService>().ProcessQueue();
            });
        }

        public void TakePhotoClick()
        {
            Page.DisplayAlert("Alert", "Take Photo Clicked!", "OK");
        }

        public void MySecureDriveClick(DateTime lastModifiedDate)
        {
            Page.Navigation.PushAsync(new MySecureDrivePage(lastModifiedDate));
        }

        public void EliminaFilesButtonClick(List<File> listFile)
        {
            var popup = new DeletePage(listFile, "Elimina", "Sei sicuro di voler eliminare gli elementi selezionati?");
            registerDismissPopup(popup);

            this.Page.ShowPopup(popup);
        }

        /// <summary>
        /// Downloads every listed file, saves each one through the ISaveFile service, then sends
        /// SendMail with this delegate as sender so listFile is reachable. With an empty list
        /// nothing is downloaded, the popup closes, and SendMail is still sent with an empty
        /// listFile.
        /// </summary>
        public async void SendEmailAttachmentsButtonClick(List<File> listaFile)
        {
            listFile = new List<File>();

            // Prima scarico il file dall'API e lo salvo in cache, poi invoco MessagingCenter per chiamare il SendMailClass

            bool result = true;
            LoadingPage LoadDownload = new LoadingPage("Download in corso...");
            Page.ShowPopup(LoadDownload);
            // Back navigation stays off until finally, which runs on success, on a failed save and
            // on an exception alike.
            App.EnableBackButton = false;

            Dictionary<string, IBLResult<byte[]>> results = new Dictionary<string, IBLResult<byte[]>>();

            try
            {
                // The downloads run in sequence off the main thread. A duplicate key in the list
                // throws from Add, and that throw reaches the catch below.
                await Task.Run(() =>
                {
                    foreach (var File in listaFile)
                    {
                        results.Add(File.key, BL.Manager.BLManager.Instance.DownloadFile(File.key));
                    }
                });

                // Runs after the downloads are awaited. The loop stops at the first failed save;
                // files saved before it remain in listFile, but no SendMail is sent.
                foreach (var res in results)
                {
                    // The key match is unambiguous because a duplicate key would already have
                    // thrown from Add.
                    var file = listaFile.First(p => p.key == res.Key);

                    if (DependencyService.Get<ISaveFile>().SaveDownloadedFile(res.Key, res.Value.Data))
                    {
                        listFile.Add(file);
                    }
                    else
                    {
                        // The popup is closed before the alert is awaited, so back navigation is
                        // re-enabled in finally only after the alert is dismissed.
                        Page.DismissPopup(LoadDownload);
                        await Page.DisplayAlert("Errore download", "Non è possibile scaricare il file " + file.fileName, "OK");
                        result = false;
                        break;
                    }
                }

                if (result)
                {
                    Page.DismissPopup(LoadDownload);
                    MessagingCenter.Send<FileCellDelegate>(this, "SendMail");
                }

                // Returning from inside try still runs finally.
                return;
            }
            catch (Exception ex)
            {
                string message = string.Empty;

                Page.DismissPopup(LoadDownload);
                // When App.IsDebugMode is true the exception text is shown; otherwise a fixed
                // message is shown.
                message = App.IsDebugMode ? "Errore: " + ex.Message : "Si è verificato un errore durante il download";

                Page.DisplayAlert("Download", message, "OK");
            }
            finally
            {
                App.EnableBackButton = true;
            }
        }

        /// <summary>
        /// Works like SpostaButtonClick, but FolderPage receives the whole list.
        /// </summary>
        public void SpostaFilesButtonClick(List<File> listFile)
        {
            // serve per il file browser, chi ha aperto il cartellapage
            App.FromDetail = false;
            Page.Navigation.PushAsync(new FolderPage(listFile, TypeActionFolder.Move));
        }

        public void ShowRequestPassphrase()
        {
            Page.Navigation.PushAsync(new RequestPassphrase());
        }

        public void ShowSetPassphrase()
        {
            // SetPassphrase takes false here and true in ShowConfirmPassphrase.
            Page.Navigation.PushAsync(new SetPassphrase(false));
        }

        public void ShowConfirmPassphrase()
        {
            Page.Navigation.PushAsync(new SetPassphrase(true));
        }

        /// <summary>
        /// Not awaited; the SetPassphrase_RequestPassphrase handler pauses before pushing the next
        /// page.
        /// </summary>
        public void PopAsync()
        {
            Page.Navigation.PopAsync();
        }

        /// <summary>
        /// Returns true only when a network is detected and the delete reports success. With no
        /// network it returns false at once and shows no popup.
        /// </summary>
        public async Task<bool> DeleteSharingClick(File file)
        {
            bool returnValue = false;

            if (DependencyService.Get<IConnectionManager>().DetectNetwork())
            {
                IBLResult resultDelete = null;

                await Task.Run(() =>
                {
                    // The popup object is created on the worker thread, but it is shown and
                    // dismissed through main-thread invokes.
                    var LoadingPage = new LoadingPage("Eliminazione condivisione in corso...");

                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Page.ShowPopup(LoadingPage);
                            App.EnableBackButton = false;
                        });

                        // Two steps: the share is looked up by the file's sharedId, and the id in
                        // that result is what DeletePublicShare takes. Any throw here reaches
                        // catch with resultDelete still null, so false is returned.
                        var resultGet = BL.Manager.BLManager.Instance.GetPublicShareFile(file.sharedId);
                        resultDelete = BL.Manager.BLManager.Instance.DeletePublicShare(resultGet.Data.id);

                        // Blocks the worker thread for 300 ms before finally dismisses the popup.
                        Task.Delay(300).Wait();
                    }
                    catch (Exception ex)
                    {
                        string message = string.Empty;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            message = App.IsDebugMode ? "Errore: " + ex.Message : "Si è verificato un errore durante la cancellazione dello sharing";

                            Page.DisplayAlert("Cancellazione Sharing", message, "OK");
                        });
                    }
                    finally
                    {
                        // finally runs after any catch. returnValue is a captured local, so the
                        // value set here is what the method returns after the await.
                        if (resultDelete != null)
                        {
                            returnValue = resultDelete.Result.Value;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                            {
                                Page.DismissPopup(LoadingPage);
                                App.EnableBackButton = true;
                            });
                    }
                });
            }

            return returnValue;
        }

        /// <summary>
        /// Runs the same lookup-then-DeletePublicShare sequence as DeleteSharingClick with its own
        /// loading text, but passes the outcome back as the task's result.
        /// </summary>
        public async Task<bool> CancelSharingClick(File file)
        {
            bool returnValue = false;

            if (DependencyService.Get<IConnectionManager>().DetectNetwork())
            {
                returnValue = await Task.Run(() =>
                {
                    IBLResult resultDelete = null;
                    var LoadingPage = new LoadingPage("Annullamento condivisione in corso...");

                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Page.ShowPopup(LoadingPage);
                            App.EnableBackButton = false;
                        });

                        var resultGet = BL.Manager.BLManager.Instance.GetPublicShareFile(file.sharedId);
                        resultDelete = BL.Manager.BLManager.Instance.DeletePublicShare(resultGet.Data.id);
                        Task.Delay(300).Wait();
                    }
                    catch (Exception ex)
                    {                        
                        string message = string.Empty;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            message = App.IsDebugMode ? "Errore: " + ex.Message : "Si è verificato un errore durante la cancellazione dello sharing";

                            Page.DisplayAlert("Cancellazione Sharing", message, "OK");
                        });
                    }
                    finally
                    {
                        if (resultDelete != null)
                        {
                            returnValue = resultDelete.Result.Value;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Page.DismissPopup(LoadingPage);
                            App.EnableBackButton = true;
                        });
                    }

                    return returnValue;
                });
            }

            return returnValue;
        }

        /// <summary>
        /// Returns nothing: success and failure are reported only by alerts, and with no network
        /// nothing happens.
        /// </summary>
        public async void CopyLinkSharingClick(File file)
        {
            if (DependencyService.Get<IConnectionManager>().DetectNetwork())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        string shareId = "";
                        var resultGet = BL.Manager.BLManager.Instance.GetPublicShareFile(file.sharedId);
                        string link;

                        // On failure, the throw goes to the catch below, which shows the error.
                        if (resultGet.Result.Value)
                        {
                            shareId = resultGet.Data.id;
                        }
                        else
                        {
                            throw new Exception("GetShareID error");
                        }

                        // The parts are concatenated with no separator added, so any separator
                        // needed after BaseURL must already be in it.
                        link = BL.Manager.BLManager.Instance.BaseURL + "app/#/public/" + shareId;

                        // The clipboard result only decides which alert is shown; both alerts are
                        // shown through the main thread.
                        if (DependencyService.Get<IClipboard>().CopyToClipboard(link))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Page.DisplayAlert("Copia Link", "Link copiato correttamente.", "OK");
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Page.DisplayAlert("Copia Link", "C'è stato un problema nella copia del link. Riprovare.", "OK");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = string.Empty;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            message = App.IsDebugMode ? "Errore: " + ex.Message : "Si è verificato un errore durante il recupero dell'url";

                            Page.DisplayAlert("CopyLink Sharing", message, "OK");
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Returns true only when a network is detected and UpdatePublicShare reports success. Any
        /// failure or exception leaves it false.
        /// </summary>
        public async Task<bool> RenewSharingClick(File file)
        {
            bool returnValue = false;

            if (DependencyService.Get<IConnectionManager>().DetectNetwork())
            {
                // Disabled only when the renewal runs; the task turns it back on.
                App.EnableBackButton = false;
                returnValue = await Task.Run(() =>
                {
                    var LoadingPage = new LoadingPage("Rinnovo condivisione in corso...");

                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Page.ShowPopup(LoadingPage);
                            App.EnableBackButton = false;
                        });

                        var resultGet = BL.Manager.BLManager.Instance.GetPublicShareFile(file.sharedId);
                        // The share found by sharedId is updated with a fixed duration of 3600, no
                        // shared_enc_dek, and the file's key as pathname.
                        UpdatePublicShareParams updatePublicShareParams = new UpdatePublicShareParams();
                        updatePublicShareParams.duration = 3600;
                        updatePublicShareParams.shared_enc_dek = null;
                        updatePublicShareParams.pathname = file.key;

                        var result = BL.Manager.BLManager.Instance.UpdatePublicShare(resultGet.Data.id, updatePublicShareParams);

                        if (result.Result.Value)
                        {
                            returnValue = true;
                        }

                        // Blocks the worker thread for 700 ms before finally closes the popup.
                        Task.Delay(700).Wait();
                    }
                    catch (Exception ex)
                    {
                        string message = string.Empty;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            message = App.IsDebugMode ? "Errore: " + ex.Message : "Si è verificato un errore durante il rinnovamento dello sharing";

                            Page.DisplayAlert("Rinnova Sharing", message, "OK");
                        });
                    }
                    finally
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Page.DismissPopup(LoadingPage);
                            App.EnableBackButton = true;
                        });
                    }

                    return returnValue;
                });
            }

            return returnValue;
        }
    }
}
