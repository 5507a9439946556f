/*
 * Declares a contract that combines settable shared state with handlers for file actions, page
 * navigation, passphrase prompts and sharing. The state is a BLManager, a file list, a login
 * manager and a flag. Single-item handlers take one File, and batch handlers take a List of File.
 * Three sharing operations run asynchronously and report a bool.
 */
using System;
using System.Collections.Generic;
using SecureDrive.BL.Manager;
using SecureDrive.Model.FileList;
using System.Threading.Tasks;

namespace SecureDrive
{
    public interface IFileCellDelegate
    {

        BLManager BLManager { get; set; }

        /// <summary>
        /// File here resolves to SecureDrive.Model.FileList.File because System.IO is not imported,
        /// so this list holds model items rather than file-system objects.
        /// </summary>
        List<File> listFile { get; set; }

        ILoginManager LoginManager { get; set; }

        bool ActionBarComplete { get; set; }

        void EliminaButtonClick(File item);

        void RinominaButtonClick(File item);

        void SpostaButtonClick(File item);

        void FirmaButtonClick(File item);

        void CondividiButtonClick(File item);

        /// <summary>
        /// The delegate is passed in explicitly, so an implementer may forward itself or a
        /// different delegate to the opened page.
        /// </summary>
        void OpenDetailPage(File item, IFileCellDelegate fileCellDelegate);

        /// <summary>
        /// hideUIUpdate defaults to false, so callers may omit it.
        /// </summary>
        void OpenSharingPage(File item, IFileCellDelegate fileCellDelegate, bool hideUIUpdate = false);

        void CloseDetailPage();

        void OpenSharingPageUpdate(File item, string shared_enc_dek);

        void SettingsClick();

        void MySecureDriveClick(DateTime lastModifiedDate);

        void CreateFolderClick(string folderLevel);

        void UploadClick(string folder, string filename, byte[] bytes);

        void TakePhotoClick();

        void EliminaFilesButtonClick(List<File> listFile);

        void SendEmailAttachmentsButtonClick(List<File> listFile);

        void SpostaFilesButtonClick(List<File> listFile);

        void ShowRequestPassphrase();

        void ShowSetPassphrase();

        void ShowConfirmPassphrase();

        void PopAsync();

        /// <summary>
        /// Callers must await these tasks to obtain the bool result.
        /// </summary>
        Task<bool> DeleteSharingClick(File file);
        Task<bool> CancelSharingClick(File file);

        void CopyLinkSharingClick(File file);

        Task<bool> RenewSharingClick(File file);
    }
}
