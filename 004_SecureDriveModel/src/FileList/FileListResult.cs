using System;
using System.Collections.Generic;
using System.Linq;
using SecureDrive.Model.Basis;

namespace SecureDrive.Model.FileList
{
	/// <summary>
	/// Holds one listing of the user's files and folders and the filters that build each view from
	/// it. Folder keys end with a slash, so folders sit one slash deeper than their name suggests.
	/// </summary>
	public class FileListResult
	{
        private static string TOPSECRETAREA = "SecureVault/";
        /// <summary>
        /// Array of files corresponding to the request path filtered at the first 
        /// level. 
        /// Contains folders and files.
        /// </summary>
        public IList<File> files_list { get; set; }

        public BasisResponse last_commit { get; set; }

        public FileListStatus status { get; set; }
		

        /// <summary>
        /// Filters the file with a key parameter and return a array of files that fits on the folder selected.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="path">Path.</param>
        public List<File> FilterFile(string path)
        {
            // Folders come first, then files. Each group is sorted by key.
            List<File> list = files_list.Where(folders => IsInPath(folders, path)).Where(folders => folders.IsFolder()).OrderBy(folders => folders.key).ToList();
            List<File> filelist = files_list.Where(file => IsInPath(file, path) ).Where(file => !file.IsFolder()).OrderBy(file => file.key).ToList();
            List<File> result = new List<File>();
            // Only the root listing lifts the protected area to the front. Inside any other path
            // it sorts like any other folder.
            if (path == string.Empty)
            {
                // The loop walks backwards so that RemoveAt does not shift the entries still to be
                // visited.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    // This is an exact, case-sensitive match on the key including its trailing
                    // slash. A key without the slash is not lifted.
                    if (list[i].key == TOPSECRETAREA)
                    {
                        List<File> aux = new List<File>();
                        aux.Add(list[i]);
                        list.RemoveAt(i);
                        result.AddRange(aux);
                    }
                }
            }
            result.AddRange(list);
            result.AddRange(filelist);
            return result;
        }

        /// <summary>
        /// Filters the file that is not in the path directly.
        /// </summary>
        /// <returns>The file not in.</returns>
        /// <param name="path">Path.</param>
        public List<File> FilterFileNotIn(string path)
        {
            // This keeps everything not directly under the path. Folders whose folderLevel equals
            // the path are also dropped.
            List<File> list = files_list.Where(folders => !IsInPath(folders, path) && folders.folderLevel != path).Where(folders => folders.IsFolder()).OrderBy(folders => folders.key).ToList();
            List<File> filelist = files_list.Where(file => !IsInPath(file, path) ).Where(file => !file.IsFolder()).OrderBy(file => file.key).ToList();
            List<File> result = new List<File>();
            if (path == string.Empty)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].key == TOPSECRETAREA)
                    {
                        List<File> aux = new List<File>();
                        aux.Add(list[i]);
                        list.RemoveAt(i);
                        result.AddRange(aux);
                    }
                }
            }
            result.AddRange(list);
            result.AddRange(filelist);
            return result;
        }

        /// <summary>
        /// Filters the folder.
        /// </summary>
        /// <returns>The folder.</returns>
        /// <param name="path">Path.</param>
        public List<File> FilterFolder(string path)
        {
            // Unlike FilterFolder's siblings, this also keeps folders whose folderLevel equals the
            // path.
            List<File> list = files_list.Where(folders => IsInPath(folders, path) || folders.folderLevel == path).Where(folders => folders.IsFolder()).OrderBy(folders => folders.key).ToList();
            List<File> result = new List<File>();
            if (path == string.Empty)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].key == TOPSECRETAREA)
                    {
                        List<File> aux = new List<File>();
                        aux.Add(list[i]);
                        list.RemoveAt(i);
                        result.AddRange(aux);
                    }
                }
            }
            result.AddRange(list);
            return result;
        }

        /// <summary>
        /// Filters the folder that is not in the  path directly.
        /// </summary>
        /// <returns>The folder not in.</returns>
        /// <param name="path">Path.</param>
        public List<File> FilterFolderNotIn(string path)
        {
            List<File> list = files_list.Where(folders => !IsInPath(folders, path) && folders.folderLevel != path).Where(folders => folders.IsFolder()).OrderBy(folders => folders.key).ToList();
            List<File> result = new List<File>();
            if (path == string.Empty)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (list[i].key == TOPSECRETAREA)
                    {
                        List<File> aux = new List<File>();
                        aux.Add(list[i]);
                        list.RemoveAt(i);
                        result.AddRange(aux);
                    }
                }
            }
            result.AddRange(list);
            return result;
        }
        /// <summary>
        /// Gets the shared files completing the extra data info over the public shared entity info.
        /// </summary>
        /// <returns>The shared files.</returns>
        /// <param name="ListSharedFiles">Shared list files.</param>
        public List<File> GetSharedFiles(List<SecureDrive.Model.PublicShareEntity.PublicShareFile> ListSharedFiles)
        {
            List<File> ListFiles = new List<File>();
            List<File> List = new List<File>();
            if (ListSharedFiles == null)
            {
                return ListFiles;
            }
            foreach (PublicShareEntity.PublicShareFile Item in ListSharedFiles)
            {
                // This is an exact key match. An empty result means the shared item is no longer
                // in the listing and is treated as deleted.
                List = files_list.Where(file => file.key == Item.pathname).OrderBy(file => file.key).ToList();

                File NewFile = new File();

                NewFile.key                 = Item.pathname;
                if (List.Count>0)//Shared 1 (OK)
                {
                    // The status is decided from the shared pathname alone, as the new File has
                    // only its key set at this point.
                    if (NewFile.IsInTopSecretArea())
                    {
                        NewFile.SharingStatus = SecureDrive.Model.Enum.FileSharingStatusEnum.CRYPTEDOK;
                    }
                    else
                    {
                        NewFile.SharingStatus = SecureDrive.Model.Enum.FileSharingStatusEnum.UNCRYPTEDOK;
                    }
                    // Later checks override earlier ones. A share that is both expired and
                    // modified ends up MODIFIED.
                    if (Item.expired) //Shared 3 (EXP)
                    {
                        NewFile.SharingStatus = SecureDrive.Model.Enum.FileSharingStatusEnum.EXPIRED;
                    }
                    if (Item.file_status == "ENCRYPTED_MODIFIED")//Shared 4 (DIF)
                    {
                        NewFile.SharingStatus = SecureDrive.Model.Enum.FileSharingStatusEnum.MODIFIED;
                    }
                }
                else //Shared 2 (DEL) 
                {
                    NewFile.SharingStatus = SecureDrive.Model.Enum.FileSharingStatusEnum.DELETED;
                }
                NewFile.download_count = Item.download_count;
                // The expiry time is stored in lmtime, so for shared entries that field holds when
                // the share expires.
                NewFile.lmtime         = Item.expires_on;
                NewFile.sharedId       =  Item.id;
                switch (NewFile.SharingStatus)
                {
                    case Model.Enum.FileSharingStatusEnum.CRYPTEDOK:
                        NewFile.Buttons = Model.Enum.FileSharingButtonsEnum.LINKCOPY | Model.Enum.FileSharingButtonsEnum.CANCEL;
                        break;
                    case Model.Enum.FileSharingStatusEnum.DELETED:
                        NewFile.Buttons = Model.Enum.FileSharingButtonsEnum.DELETE;
                        break;
                    case Model.Enum.FileSharingStatusEnum.EXPIRED:
                        NewFile.Buttons = Model.Enum.FileSharingButtonsEnum.DELETE | Model.Enum.FileSharingButtonsEnum.RENEW;
                        break;
                    case Model.Enum.FileSharingStatusEnum.MODIFIED:
                        NewFile.Buttons = Model.Enum.FileSharingButtonsEnum.DELETE | Model.Enum.FileSharingButtonsEnum.RENEW;
                        break;
                    case Model.Enum.FileSharingStatusEnum.UNCRYPTEDOK:
                        NewFile.Buttons = Model.Enum.FileSharingButtonsEnum.LINKCOPY | Model.Enum.FileSharingButtonsEnum.CANCEL;
                        break;
                    default:
                        break;
                }
                ListFiles.Add(NewFile);

            }
            // The result is re-sorted by key because the input order of shares is not relied on.
            return ListFiles.OrderBy(file => file.key).ToList();
        }

        /// <summary>
        /// Gets the searched list of files by a filter.
        /// </summary>
        /// <returns>The searched list.</returns>
        /// <param name="filter">Filter.</param>
        /// <param name="basefolder"></param>
        public List<File> GetSearchedList(string filter,string basefolder)
        {
            // Filter all the file/folder key by the filter text.
            // Get only those that are from the base folder.
            List<File> List = files_list.Where(file => file.key.StartsWith(basefolder) && GetFileName(file.key).Contains(filter.ToLower().Trim())).OrderBy(file => file.key).ToList();

            List<File> list  = List.Where(folders => folders.IsFolder()).OrderBy(folders => folders.key).ToList();
            List<File> filelist = List.Where(file => !file.IsFolder()).OrderBy(file => file.key).ToList();
            List<File> result = new List<File>();
            // Unlike the Filter methods, the protected area is lifted to the front regardless of
            // basefolder.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].key == TOPSECRETAREA)
                {
                    List<File> aux = new List<File>();
                    aux.Add(list[i]);
                    list.RemoveAt(i);
                    result.AddRange(aux);
                }
            }
            result.AddRange(list);
            result.AddRange(filelist);
            return result;

        }

        /// <summary>
        /// Function to get file name from its key.
        /// Using "/" as a separator and then getting the last element of 
        /// it we obtain the name of the file.
        /// </summary>
        /// <returns>The file name.</returns>
        /// <param name="key">Key.</param>
        public string GetFileName(string key)
        {
            string result = string.Empty;
            string[] elements = key.Split('/');
            // A trailing slash leaves an empty last element, so the one before it is taken. For
            // example, "a/b/" gives "b" and "a/c.txt" gives "c.txt". A key of just "/" yields an
            // empty name, and an empty key throws.
            result = elements[elements.Length - 1].Length == 0 ? elements[elements.Length - 2] : elements[elements.Length - 1];
            return result.ToLower();
        }

        /// <summary>
        /// Gets the file by its key.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="key">Key.</param>
        public File GetFile(string key)
        {
            List<File> fileList = files_list.
                Where(element => element.key == key).ToList();
            // Only the first match is returned when keys repeat. Null is returned if there is
            // none.
            if (fileList.Count > 0) { return fileList[0]; }
            return null;
        }

        public bool Exists(string key)
        {
            List<File> fileList = files_list.Where(element => element.key == key).ToList();
            return fileList.Count > 0;
        }

        public void RemoveFile(string key)
        {
            // Only the first entry with this key is removed. Duplicates stay.
            File file = GetFile(key);
            if (file != null)
                files_list.Remove(file);
        }

        /// <summary>
        /// Determines if an item is in the path.
        /// </summary>
        /// <returns>true if is in path; otherwise, false.</returns>
        /// <param name="file">File.</param>
        /// <param name="path">Path.</param>
        private bool IsInPath(File file, string path)
        {

            if (file.IsFolder())
            {
                if (path == "")
                {
                    // At the root, a top-level folder such as "docs/" has exactly one slash.
                    return GetSlashNumber(file.key) == 1;
                }
                // The folder must be exactly one level below the path. For example, path "a/" (1
                // slash) accepts "a/b/" (2 slashes) but not "a/b/c/".
                return GetSlashNumber(file.key) - GetSlashNumber(path) == 1 && file.key.StartsWith(path);
            }
            else
            {
                if (file.GetFilePath() == path)
                {
                    // This excludes a file whose key is identical to the path, which would leave
                    // an empty name.
                    return (path == "" ? file.key : file.key.Replace(path, "")).Length > 0;
                }

                return false;
            }
        }

        private int GetSlashNumber(string path)
        {
            // This counts the '/' characters. For example, "a/b/" gives 2.
            return path.Length - path.Replace("/", "").Length;
        }
    }
}
