/*
 * Android file service registered with the Xamarin.Forms dependency service. It writes bytes under
 * the public Downloads folder or to a given path, and it opens a saved download in another app
 * through a FileProvider URI. Download paths are confined to Downloads by IsInsideFolder before
 * any folder is made or file touched. Failures come back as false instead of exceptions.
 */
using SecureDrive;
using System;
using SecureDrive.Api.Interfaces;
using Java.IO;
using Android.OS;
using System.IO;
using Environment = Android.OS.Environment;
using SecureDrive.MimeTypeMap;
using static Android.Support.V4.Content.FileProvider;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using System.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(SecureDrive.Droid.SaveFile_Android))]
namespace SecureDrive.Droid
{
    public class SaveFile_Android : ISaveFile
    {
        public SaveFile_Android()
        {
        }

        /// <summary>
        /// Asks only when the permission isn't granted yet. RequestPermissions does not wait for
        /// the user, so the caller carries on in the same call.
        /// </summary>
        void CheckPermission(string permission)
        {
            if (MainActivity.Instance.CheckSelfPermission(permission) != Android.Content.PM.Permission.Granted)
            {
                MainActivity.Instance.RequestPermissions(new string[] { permission }, 0);
            }
        }

        /// <summary>
        /// Both paths are normalized, and the base gets a trailing separator so that a sibling such
        /// as Download2 can't pass as Download. Example: /sdcard/Download/../x resolves to
        /// /sdcard/x and gives false. The comparison is ordinal, so case counts.
        /// </summary>
        static bool IsInsideFolder(string baseDir, string fullPath)
        {
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// The file name may contain subfolders separated by '/', and any missing ones are created.
        /// Returns false if the name escapes Downloads or if any step throws.
        /// </summary>
        public bool SaveDownloadedFile(string filename, byte[] filebyte)
        {
            bool isOk = true;
            try
            {
                CheckPermission(Android.Manifest.Permission.WriteExternalStorage);
                var path = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads);
                var filesdir = path.AbsolutePath;
                if (!IsInsideFolder(filesdir, Path.Combine(filesdir, filename)))
                {
                    return false;
                }
                // Removes the last segment to keep only the folder part: a/b/c.pdf gives a/b, and
                // a plain c.pdf gives an empty string, which Path.Combine turns into Downloads
                // itself.
                var paths = filename.Split('/').ToList();
                string p = "";
                if (paths.Count > 0)
                {
                    paths.RemoveAt(paths.Count - 1);
                    p = string.Join("/",paths);
                }
                           
                Java.IO.File file = new Java.IO.File(System.IO.Path.Combine(filesdir, p));
                 
                if (!file.Exists())
                {
                    System.IO.Directory.CreateDirectory(file.ToString());                    
                }

                System.IO.File.WriteAllBytes(Path.Combine(filesdir,filename), filebyte);
            }
            catch (Exception ex)
            {
                // On failure, any file at the target path is deleted so a partly written download
                // does not stay behind.
                var fp = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath,filename);
                if(System.IO.File.Exists(fp))
                {
                    System.IO.File.Delete(fp);
                }
            isOk = false;
            }
            return isOk;
        }

        /// <summary>
        /// Writes to the path exactly as given, with no folder check or creation; if the folder is
        /// missing, the write throws and the method returns false.
        /// </summary>
        public bool SaveFile(byte[] filebyte, string filename)
        {
            try
            {
                CheckPermission(Android.Manifest.Permission.WriteExternalStorage);
                System.IO.File.WriteAllBytes(filename, filebyte);
                return true;
            }
            catch (Exception ex)
            {
                return false;

            }
            
        }

        /// <summary>
        /// Opens a file in Downloads with whichever app handles its MIME type, granting that app
        /// read access to the FileProvider URI. Returns true even when no app is found, in which
        /// case a toast is shown.
        /// </summary>
        public bool ApriCon(string filename)
        {
            try
            {
                CheckPermission(Android.Manifest.Permission.WriteExternalStorage);
                var path = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads);
                var filesdir = path.AbsolutePath;
                var paths = filename.Split('/').ToList();
                string p = "";
                if (paths.Count > 0)
                {
                    paths.RemoveAt(paths.Count - 1);
                    p =  string.Join("/",paths);
                }
                // Checks both the folder and the final file, the file's name resolved against that
                // folder.
                if (!IsInsideFolder(filesdir, System.IO.Path.Combine(filesdir, p, "x"))
                    || !IsInsideFolder(filesdir, new Java.IO.File(new Java.IO.File(System.IO.Path.Combine(filesdir, p)), System.IO.Path.GetFileName(filename)).AbsolutePath))
                {
                    return false;
                }
                Java.IO.File _directory = new Java.IO.File(System.IO.Path.Combine(filesdir, p));
                if (!_directory.Exists())
                {
                    System.IO.Directory.CreateDirectory(_directory.ToString());
                }

                // Built from the checked folder and the bare file name, exactly as in the second
                // check above, so the URI points where the check looked.
                Java.IO.File file_new = new Java.IO.File(_directory, System.IO.Path.GetFileName(filename));

                var OutUri = GetUriForFile(MainActivity.Instance, MainActivity.FileProviderAuthority, file_new);

                var mimeType = MimeTypeMap.MimeTypeMap.GetMimeType(System.IO.Path.GetExtension(filename));

                var myIntent = new Intent(Intent.ActionView);

                myIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                myIntent.AddFlags(ActivityFlags.ClearWhenTaskReset);
                myIntent.AddFlags(ActivityFlags.NewTask);
                myIntent.SetDataAndType(OutUri, mimeType);
                try
                {
                    Forms.Context.StartActivity(myIntent);
                }
                catch (Exception ex)
                {
                    Toast.MakeText(Forms.Context, "Nessuna applicazione disponibile per visualizzare il File", ToastLength.Short).Show();
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }        
        }

        /// <summary>
        /// Ignores its arguments, writes nothing and returns true.
        /// </summary>
        public bool SaveDownloadedFile(string filename, byte[] filebyte, bool toPhotoBook)
        {
            return true;
        }
    }
}
