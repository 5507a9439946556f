/*
 * Models one entry of a remote drive listing. The entry is identified by a slash-separated key,
 * and a trailing slash or an empty key marks a folder. Every derived value comes from that key:
 * the path properties cut it at its last slash, IsFolder and the two root constants choose between
 * folder and file handling, and the extension picks an icon. A sharing status other than UNSHARED,
 * set after construction, can take precedence over folder or extension when icons are chosen.
 * IsLocked checks the key against a dictionary of pending operations, and for folders also every
 * queued key beneath it, and returns a LockResult; timestamps are read as seconds since the Unix
 * epoch and shown in local time.
 */
using System;
using System.IO;
using SecureDrive.Model.Enum;
using System.Collections.Generic;

namespace SecureDrive.Model.FileList
{

    /// <summary>
    /// No parent or child references are stored. Depth, parent path and containment are all derived
    /// from the key text on each call.
    /// </summary>
    public class File
    {
		/// <summary>
		/// Key of the first root folder. IsInTopSecretArea uses it as a prefix, while IsFolderRoot
		/// and both icon methods compare it with the whole key. The trailing slash is part of the
		/// value, so it can only equal a folder key.
		/// </summary>
		private static string TOPSECRETAREA = "SecureVault/";
		/// <summary>
		/// Key of the second root folder, compared whole by IsFolderRoot and the icon methods. Like
		/// the other constant it ends in '/', so only a folder key can equal it.
		/// </summary>
		private static string SECURESYNC = "SecureSync/";

        /// <summary>
        /// Slash-separated path of the entry; a trailing '/' marks a folder and an empty string
        /// also counts as a folder. Nearly every member dereferences it without a null check, so it
        /// has to be assigned before any path, icon or lock member is used.
        /// </summary>
        public string key { get; set; }
        public string sharedId { get; set; }
        public string etag { get; set; }
        public long size { get; set; }
        /// <summary>
        /// Seconds since the Unix epoch as read by lmtimeString; a fractional part is passed on to
        /// DateTime.AddSeconds rather than dropped.
        /// </summary>
        public double lmtime { get; set; }
        public bool isBack { get; set; }
        public int download_count { get; set; }

        /// <summary>
        /// Starts as UNSHARED. Any other value makes ImageName, and ImageResourceID when
        /// ShowAllFiles is false, return a status icon instead of a folder or file-type icon.
        /// </summary>
        public FileSharingStatusEnum SharingStatus { get; set; }
        public FileSharingButtonsEnum Buttons { get; set; }

        /// <summary>
        /// Selection flag kept outside the auto-properties and reached only through isSelected and
        /// setSelected.
        /// </summary>
        private bool selected;

        /// <summary>
        /// Sets the sharing defaults explicitly. key and the other properties stay at their type
        /// defaults, a null key and zero size, until the caller assigns them.
        /// </summary>
        public File ()
        {
            SharingStatus = FileSharingStatusEnum.UNSHARED;
            Buttons = FileSharingButtonsEnum.NONE;
        }

        /// <summary>
        /// Recomputed from lmtime on every read, so a changed lmtime or a changed device time zone
        /// shows up the next time the value is read.
        /// </summary>
        public string lmtimeString
        {
            get
            {
                return GetDateFromTimeStamp (lmtime);
            }
        }

        /// <summary>
        /// Parent path without a trailing slash, cut before the last '/'. For 'docs/a/b.txt'
        /// LastIndexOf gives 6 and the result is 'docs/a'. The folder 'docs/a/' also gives
        /// 'docs/a', because its own trailing slash is the last one.
        /// </summary>
        public string folderFile
        {
            get
            {
                int lastSlashIndex = key.LastIndexOf ('/');
                // A key with no slash gives -1, which the conditional turns into 0, so the result
                // is an empty string instead of an exception.
                return key.Substring (0, lastSlashIndex < 0 ? 0 : lastSlashIndex);
            }
        }

        /// <summary>
        /// Last path segment, using the segment before the trailing slash for folders.
        /// </summary>
        public string fileName
        {
            get
            {
                string fileName = "";
                // A key without any slash, including the empty root key, skips the split and
                // returns an empty string.
                if (key.Contains ("/")) {
                    string[] tmpArr = key.Split ('/');
                    // 'docs/a/' splits into 'docs', 'a' and an empty last element, so Length - 2
                    // picks 'a'. 'docs/a/b.txt' splits into three parts and Length - 1 picks
                    // 'b.txt'.
                    if (IsFolder ()) {
                        fileName = tmpArr [tmpArr.Length - 2];
                    } else {
                        fileName = tmpArr [tmpArr.Length - 1];
                    }
                }
                return fileName;
            }
        }

        /// <summary>
        /// Everything up to and including the last '/', so a folder key maps to itself.
        /// 'docs/a/b.txt' gives 'docs/a/', and 'docs/a/' also gives 'docs/a/'. IsFolderRoot relies
        /// on this.
        /// </summary>
        public string folderLevel
        {
            get
            {
               
                // With no slash, LastIndexOf returns -1 and the +1 makes it 0, giving an empty
                // string.
                int lastSlashIndex = key.LastIndexOf ('/') + 1;

                return key.Substring (0, lastSlashIndex < 0 ? 0 : lastSlashIndex);

            }
        }

        /// <summary>
        /// Property form of LevelTranslationFolder, recomputed from key on each read.
        /// </summary>
        public int levelTranslationFolder
        {
            get
            {
                return LevelTranslationFolder ();
            }
        }

        /// <summary>
        /// Nesting depth times 15, found by counting slashes after dropping the key's final
        /// character so that a folder's own trailing slash does not add a level.
        /// </summary>
        private int LevelTranslationFolder ()
        {
            int translated = 0;

            // Keys without a slash stay at 0. The guard also keeps Substring away from an empty
            // key, where Length - 1 would be -1.
            if (key.Contains ("/")) {
                // Worked values: 'docs/a/' becomes 'docs/a', which is 2 parts, level 1, result 15.
                // 'docs/a/b.txt' becomes 'docs/a/b.tx', which is 3 parts, result 30. 'SecureSync/'
                // becomes 1 part, result 0.
                translated = (key.Substring (0, key.Length - 1).Split ('/').Length - 1) * 15;
            }


            return translated;
        }


        /// <summary>
        /// Returns the flag last set by setSelected; false on a new instance.
        /// </summary>
        public bool isSelected ()
        {
            return selected;
        }

        public void setSelected (bool selected)
        {
            this.selected = selected;

        }


        /// <summary>
        /// Directory part of key, normalised to forward slashes and ended with '/'.
        /// Path.GetDirectoryName returns the platform's separator, so 'docs/a/b.txt' can come back
        /// as 'docs\a' and is rewritten to 'docs/a/'. A folder key 'docs/a/' yields 'docs/a' and so
        /// the same 'docs/a/'.
        /// </summary>
        public string GetFilePath ()
        {
            string path = System.IO.Path.GetDirectoryName (key);

            // Only a non-empty directory gets the trailing slash. A key with no directory part
            // returns an empty string, so the result can be prefixed to a bare name either way.
            if (path != "") {
                path = path.Replace ("\\", "/") + "/";
            }

            return path;
        }

        /// <summary>
        /// The empty key counts as a folder, which makes it the root for IsLocked's prefix scan and
        /// sends it to the folder branch of both icon methods.
        /// </summary>
        public bool IsFolder ()
        {
            if (key.Length == 0)
                return true;
            // Only the last character decides. 'a.b/' is a folder, and 'a/b' is a file even if
            // such a directory exists.
            return key [key.Length - 1] == '/';
        }

        /// <summary>
        /// Prefix test, so it is true for the root folder key itself and for every key under it,
        /// for example 'SecureVault/x/y.pdf'.
        /// </summary>
        public bool IsInTopSecretArea ()
        {
            return (key.StartsWith (TOPSECRETAREA));
        }

        public bool IsFolderRoot ()
        {
            
            // folderLevel of a folder key is the whole key, so this is true only when the key
            // equals one of the two root constants exactly. 'SecureSync/x/' has a longer
            // folderLevel and fails. The empty key is a folder, but its folderLevel is empty, so
            // it also fails.
            return IsFolder () && (folderLevel == TOPSECRETAREA || folderLevel == SECURESYNC);
        }


        /// <summary>
        /// Reads timestamp as seconds after the Unix epoch and renders a two-digit day and an
        /// abbreviated month in local time.
        /// </summary>
        public string GetDateFromTimeStamp (double timestamp)
        {
			
			System.DateTime dtDateTime1 = new DateTime (1970, 1, 1, 0, 0, 0, 0);
			// AddSeconds keeps fractional seconds. A value outside the DateTime range throws
			// ArgumentOutOfRangeException.
			dtDateTime1 = dtDateTime1.AddSeconds (timestamp);
            // The epoch value has unspecified kind, which ToLocalTime treats as UTC, so the device
            // offset is added here. Near midnight this can move the displayed day.
            System.DateTime dtDateTime2 = dtDateTime1.ToLocalTime();
            // In 'dd MMM' the month abbreviation comes from the current culture, so the text
            // differs between locales.
            return dtDateTime2.ToString("dd MMM");
        }

        /// <summary>
        /// Same epoch and local-time conversion as GetDateFromTimeStamp, but it gives the full date
        /// and the time to the second. The timestamp comes from the caller and need not be lmtime.
        /// </summary>
        public string GetDateSharedFromTimeStamp (double timestamp)
        {

			System.DateTime dtDateTime1 = new DateTime (1970, 1, 1, 0, 0, 0, 0);
			dtDateTime1 = dtDateTime1.AddSeconds (timestamp);
			System.DateTime dtDateTime2 = dtDateTime1.ToLocalTime();
			// 'HH' is the 24-hour clock. In a custom format, '/' and ':' are replaced by the
			// current culture's date and time separators.
			return dtDateTime2.ToString("dd/MM/yyyy HH:mm:ss");
        }


        /// <summary>
        /// Returns an integer icon identifier chosen in three tiers. It uses sharing status first,
        /// but only when ShowAllFiles is false and the status is not UNSHARED; then the folder
        /// kind; then the file extension. With the default ShowAllFiles of true, a shared entry
        /// falls through to its folder or extension value.
        /// </summary>
        public int ImageResourceID(bool ShowAllFiles = true)
        {
            int rID = 0;
            // Both conditions are needed. An UNSHARED entry, or a call with ShowAllFiles true,
            // skips the status values entirely.
            if (SharingStatus != FileSharingStatusEnum.UNSHARED && !ShowAllFiles)
            {
                // No default case: a status value without a case here leaves rID at 0.
                switch (SharingStatus)
                {
                    case FileSharingStatusEnum.CRYPTEDOK:
                        rID = 2130837682;
                        break;
                    case FileSharingStatusEnum.DELETED:
                        rID = 2130837685;
                        break;
                    case FileSharingStatusEnum.EXPIRED:
                        rID = 2130837679;
                        break;
                    case FileSharingStatusEnum.MODIFIED:
                        rID = 2130837714;
                        break;
                    case FileSharingStatusEnum.UNCRYPTEDOK:
                        rID = 2130837729;
                        break;
                }
            }
            else if (IsFolder ())
            {
                // Whole-key comparison, so only the two root folders get their own values; folders
                // inside them get the generic folder value.
                if (key == TOPSECRETAREA)
                {
                    rID = 2130837724;
                }
                else if (key == SECURESYNC)
                {
                    rID = 2130837723;
                }
                else
                {
                    // Every other folder, including the empty root key, lands here.
                    rID = 2130837666;
                }
            }
            else
            {

                // Path.GetExtension returns the last dot suffix including the dot, and the string
                // switch compares exact characters. So 'a.tar.gz' matches '.gz', 'A.PDF' matches
                // nothing and goes to default, and a name without a dot gives an empty string,
                // also default.
                switch (System.IO.Path.GetExtension(key))
                {
                    case ".pdf":
                        rID = 2130837535;
                        break;
                    case ".csv":
                        rID = 2130837536;
                        break;
                    case ".dat":
                        rID = 2130837537;
                        break;
                    case ".xlr":
                        rID = 2130837538;
                        break;
                    case ".xls":
                        rID = 2130837539;
                        break;
                    case ".xlsx":
                        rID = 2130837540;
                        break;
                    case ".ppt":
                        rID = 2130837541;
                        break;
                    case ".pptx":
                        rID = 2130837542;
                        break;
                    case ".pps":
                        rID = 2130837543;
                        break;
                    case ".txt":
                        rID = 2130837544;
                        break;
                    case ".doc":
                        rID = 2130837545;
                        break;
                    case ".rtf":
                        rID = 2130837546;
                        break;
                    case ".tex":
                        rID = 2130837547;
                        break;
                    case ".docx":
                        rID = 2130837548;
                        break;
                    case ".text":
                        rID = 2130837549;
                        break;
                    case ".msg":
                        rID = 2130837550;
                        break;
                    case ".wpd":
                        rID = 2130837551;
                        break;
                    case ".wps":
                        rID = 2130837552;
                        break;
                    case ".page":
                        rID = 2130837553;
                        break;
                    case ".mp3":
                        rID = 2130837554;
                        break;
                    case ".m4a":
                        rID = 2130837555;
                        break;
                    case ".waw":
                        rID = 2130837556;
                        break;
                    case ".wma":
                        rID = 2130837557;
                        break;
                    case ".mpa":
                        rID = 2130837558;
                        break;
                    case ".iff":
                        rID = 2130837559;
                        break;
                    case ".aif":
                        rID = 2130837560;
                        break;
                    case ".ra":
                        rID = 2130837561;
                        break;
                    case ".mid":
                        rID = 2130837562;
                        break;
                    case ".m3v":
                        rID = 2130837563;
                        break;
                    case ".3gp":
                        rID = 2130837564;
                        break;
                    case ".swf":
                        rID = 2130837565;
                        break;
                    case ".avi":
                        rID = 2130837566;
                        break;
                    case ".asx":
                        rID = 2130837567;
                        break;
                    case ".mp4":
                        rID = 2130837568;
                        break;
                    case ".3g2":
                        rID = 2130837569;
                        break;
                    case ".mpg":
                        rID = 2130837570;
                        break;
                    case ".asf":
                        rID = 2130837571;
                        break;
                    case ".vob":
                        rID = 2130837572;
                        break;
                    case ".wmv":
                        rID = 2130837573;
                        break;
                    case ".mov":
                        rID = 2130837574;
                        break;
                    case ".srt":
                        rID = 2130837575;
                        break;
                    case ".m4v":
                        rID = 2130837576;
                        break;
                    case ".flv":
                        rID = 2130837577;
                        break;
                    case ".rm":
                        rID = 2130837578;
                        break;
                    case ".png":
                        rID = 2130837579;
                        break;
                    case ".psd":
                        rID = 2130837580;
                        break;
                    case ".psp":
                        rID = 2130837581;
                        break;
                    case ".jpg":
                        rID = 2130837582;
                        break;
                    case ".tif":
                        rID = 2130837583;
                        break;
                    // '.tif' and '.tiff' are separate cases because matching is on the exact
                    // suffix.
                    case ".tiff":
                        rID = 2130837584;
                        break;
                    case ".gif":
                        rID = 2130837585;
                        break;
                    case ".bmp":
                        rID = 2130837586;
                        break;
                    case ".tga":
                        rID = 2130837587;
                        break;
                    case ".thm":
                        rID = 2130837588;
                        break;
                    case ".yuv":
                        rID = 2130837589;
                        break;
                    case ".dds":
                        rID = 2130837590;
                        break;
                    case ".pct":
                        rID = 2130837591;
                        break;
                    case ".ai":
                        rID = 2130837592;
                        break;
                    case ".eps":
                        rID = 2130837593;
                        break;
                    case ".ps":
                        rID = 2130837594;
                        break;
                    case ".svg":
                        rID = 2130837595;
                        break;
                    case ".indd":
                        rID = 2130837596;
                        break;
                    case ".db":
                        rID = 2130837597;
                        break;
                    case ".dbf":
                        rID = 2130837598;
                        break;
                    case ".mdb":
                        rID = 2130837599;
                        break;
                    case ".pdb":
                        rID = 2130837600;
                        break;
                    case ".sql":
                        rID = 2130837601;
                        break;
                    case ".aacd":
                        rID = 2130837602;
                        break;
                    case ".app":
                        rID = 2130837603;
                        break;
                    case ".exe":
                        rID = 2130837604;
                        break;
                    case ".com":
                        rID = 2130837605;
                        break;
                    case ".bat":
                        rID = 2130837606;
                        break;
                    case ".apk":
                        rID = 2130837607;
                        break;
                    case ".jar":
                        rID = 2130837608;
                        break;
                    case ".wsf":
                        rID = 2130837609;
                        break;
                    case ".pif":
                        rID = 2130837610;
                        break;
                    case ".vb":
                        rID = 2130837611;
                        break;
                    case ".cgi":
                        rID = 2130837612;
                        break;
                    case ".css":
                        rID = 2130837613;
                        break;
                    case ".js":
                        rID = 2130837614;
                        break;
                    case ".php":
                        rID = 2130837615;
                        break;
                    case ".xhtml":
                        rID = 2130837616;
                        break;
                    case ".htm":
                        rID = 2130837617;
                        break;
                    case ".html":
                        rID = 2130837618;
                        break;
                    case ".asp":
                        rID = 2130837619;
                        break;
                    case ".cer":
                        rID = 2130837620;
                        break;
                    case ".jsp":
                        rID = 2130837621;
                        break;
                    case ".cfm":
                        rID = 2130837622;
                        break;
                    case ".aspx":
                        rID = 2130837623;
                        break;
                    case ".rss":
                        rID = 2130837624;
                        break;
                    case ".csr":
                        rID = 2130837625;
                        break;
                    case ".less":
                        rID = 2130837626;
                        break;
                    case ".xml":
                        rID = 2130837627;
                        break;
                    case ".otf":
                        rID = 2130837628;
                        break;
                    case ".ttf":
                        rID = 2130837629;
                        break;
                    case ".fon":
                        rID = 2130837630;
                        break;
                    case ".fnt":
                        rID = 2130837631;
                        break;
                    case ".eot":
                        rID = 2130837632;
                        break;
                    case ".woff":
                        rID = 2130837633;
                        break;
                    case ".zip":
                        rID = 2130837634;
                        break;
                    case ".zipx":
                        rID = 2130837635;
                        break;
                    case ".rar":
                        rID = 2130837636;
                        break;
                    case ".targ":
                        rID = 2130837637;
                        break;
                    case ".sitx":
                        rID = 2130837638;
                        break;
                    case ".deb":
                        rID = 2130837639;
                        break;
                    case ".7z":
                        rID = 2130837640;
                        break;
                    case ".pkg":
                        rID = 2130837641;
                        break;
                    case ".rmp":
                        rID = 2130837642;
                        break;
                    case ".cbr":
                        rID = 2130837643;
                        break;
                    case ".gz":
                        rID = 2130837644;
                        break;
                    case ".dmg":
                        rID = 2130837645;
                        break;
                    case ".cue":
                        rID = 2130837646;
                        break;
                    case ".bin":
                        rID = 2130837647;
                        break;
                    case ".iso":
                        rID = 2130837648;
                        break;
                    case ".hdf":
                        rID = 2130837649;
                        break;
                    case ".vcd":
                        rID = 2130837650;
                        break;
                    case ".bak":
                        rID = 2130837651;
                        break;
                    case ".tmp":
                        rID = 2130837652;
                        break;
                    case ".ics":
                        rID = 2130837653;
                        break;
                    case ".msi":
                        rID = 2130837654;
                        break;
                    case ".cfg":
                        rID = 2130837655;
                        break;
                    case ".ini":
                        rID = 2130837656;
                        break;
                    case ".prf":
                        rID = 2130837657;
                        break;
                    case ".log":
                        rID = 2130837658;
                        break;
                    // '.tar' and '.targ' are separate exact suffixes; neither matches the other.
                    case ".tar":
                        rID = 2130837659;
                        break;
                    case ".vcf":
                        rID = 2130837660;
                        break;
                    case ".key":
                        rID = 2130837661;
                        break;
                    case ".sdf":
                        rID = 2130837662;
                        break;
                    case ".gbr":
                        rID = 2130837663;
                        break;
                    case ".ged":
                        rID = 2130837664;
                        break;
                    // Unlisted extensions, upper-case variants and names without an extension all
                    // end up here.
                    default:
                        rID = 2130837667;
                        break;
                }
            }
            return rID;
        }

        /// <summary>
        /// Returns an image file name using the same tiers as ImageResourceID, but without the
        /// ShowAllFiles flag. The extension cases list the same extensions in the same order as
        /// ImageResourceID, and each file name carries a running four-digit index.
        /// </summary>
        public String ImageName()
        {
            string fName = string.Empty;
            // There is no flag here, so any status other than UNSHARED selects a status image, for
            // folders as well as files.
            if (SharingStatus != FileSharingStatusEnum.UNSHARED)
            {
                // No default case: a status without a case here returns string.Empty.
                switch (SharingStatus)
                {
                    case FileSharingStatusEnum.CRYPTEDOK:
                        fName = "criptato.png";
                        break;
                    case FileSharingStatusEnum.DELETED:
                        fName = "eliminato.png";
                        break;
                    case FileSharingStatusEnum.EXPIRED:
                        fName = "cond_scaduta.png";
                        break;
                    case FileSharingStatusEnum.MODIFIED:
                        fName = "modificato.png";
                        break;
                    case FileSharingStatusEnum.UNCRYPTEDOK:
                        fName = "valido.png";
                        break;
                }
            }
            else if (IsFolder())
            {
                // Exact match on the whole key, as in ImageResourceID; nested folders fall through
                // to the generic folder image.
                if (key == TOPSECRETAREA)
                {
                    fName = "top_secret_area.png";
                }
                else if (key == SECURESYNC)
                {
                    fName = "securesync.png";
                }
                else
                {
                    fName = "folder.png";
                }
            }
            else
            {

                // Uses the same case-sensitive match on the last suffix as ImageResourceID.
                // Extensions starting with a digit (.3gp, .3g2, .7z) use an 'e_' in their file
                // names.
                switch (System.IO.Path.GetExtension(key))
                {
                    case ".pdf":
                        fName = "ft__0000_pdf.png";
                        break;
                    case ".csv":
                        fName = "ft__0001_csv.png";
                        break;
                    case ".dat":
                        fName = "ft__0002_dat.png";
                        break;
                    case ".xlr":
                        fName = "ft__0003_xlr.png";
                        break;
                    case ".xls":
                        fName = "ft__0004_xls.png";
                        break;
                    case ".xlsx":
                        fName = "ft__0005_xlsx.png";
                        break;
                    case ".ppt":
                        fName = "ft__0006_ppt.png";
                        break;
                    case ".pptx":
                        fName = "ft__0007_pptx.png";
                        break;
                    case ".pps":
                        fName = "ft__0008_pps.png";
                        break;
                    case ".txt":
                        fName = "ft__0009_txt.png";
                        break;
                    case ".doc":
                        fName = "ft__0010_doc.png";
                        break;
                    case ".rtf":
                        fName = "ft__0011_rtf.png";
                        break;
                    case ".tex":
                        fName = "ft__0012_tex.png";
                        break;
                    case ".docx":
                        fName = "ft__0013_docx.png";
                        break;
                    case ".text":
                        fName = "ft__0014_text.png";
                        break;
                    case ".msg":
                        fName = "ft__0015_msg.png";
                        break;
                    case ".wpd":
                        fName = "ft__0016_wpd.png";
                        break;
                    case ".wps":
                        fName = "ft__0017_wps.png";
                        break;
                    case ".page":
                        fName = "ft__0018_page.png";
                        break;
                    case ".mp3":
                        fName = "ft__0019_mp3.png";
                        break;
                    case ".m4a":
                        fName = "ft__0020_m4a.png";
                        break;
                    case ".waw":
                        fName = "ft__0021_waw.png";
                        break;
                    case ".wma":
                        fName = "ft__0022_wma.png";
                        break;
                    case ".mpa":
                        fName = "ft__0023_mpa.png";
                        break;
                    case ".iff":
                        fName = "ft__0024_iff.png";
                        break;
                    case ".aif":
                        fName = "ft__0025_aif.png";
                        break;
                    case ".ra":
                        fName = "ft__0026_ra.png";
                        break;
                    case ".mid":
                        fName = "ft__0027_mid.png";
                        break;
                    case ".m3v":
                        fName = "ft__0028_m3v.png";
                        break;
                    case ".3gp":
                        fName = "ft__0029_e_3gp.png";
                        break;
                    case ".swf":
                        fName = "ft__0030_swf.png";
                        break;
                    case ".avi":
                        fName = "ft__0031_avi.png";
                        break;
                    case ".asx":
                        fName = "ft__0032_asx.png";
                        break;
                    case ".mp4":
                        fName = "ft__0033_mp4.png";
                        break;
                    case ".3g2":
                        fName = "ft__0034_e_3g2.png";
                        break;
                    case ".mpg":
                        fName = "ft__0035_mpg.png";
                        break;
                    case ".asf":
                        fName = "ft__0036_asf.png";
                        break;
                    case ".vob":
                        fName = "ft__0037_vob.png";
                        break;
                    case ".wmv":
                        fName = "ft__0038_wmv.png";
                        break;
                    case ".mov":
                        fName = "ft__0039_mov.png";
                        break;
                    case ".srt":
                        fName = "ft__0040_srt.png";
                        break;
                    case ".m4v":
                        fName = "ft__0041_m4v.png";
                        break;
                    case ".flv":
                        fName = "ft__0042_flv.png";
                        break;
                    case ".rm":
                        fName = "ft__0043_rm.png";
                        break;
                    case ".png":
                        fName = "ft__0044_png.png";
                        break;
                    case ".psd":
                        fName = "ft__0045_psd.png";
                        break;
                    case ".psp":
                        fName = "ft__0046_psp.png";
                        break;
                    case ".jpg":
                        fName = "ft__0047_jpg.png";
                        break;
                    case ".tif":
                        fName = "ft__0048_tif.png";
                        break;
                    case ".tiff":
                        fName = "ft__0049_tiff.png";
                        break;
                    case ".gif":
                        fName = "ft__0050_gif.png";
                        break;
                    case ".bmp":
                        fName = "ft__0051_bmp.png";
                        break;
                    case ".tga":
                        fName = "ft__0052_tga.png";
                        break;
                    case ".thm":
                        fName = "ft__0053_thm.png";
                        break;
                    case ".yuv":
                        fName = "ft__0054_yuv.png";
                        break;
                    case ".dds":
                        fName = "ft__0055_dds.png";
                        break;
                    case ".pct":
                        fName = "ft__0056_pct.png";
                        break;
                    case ".ai":
                        fName = "ft__0057_ai.png";
                        break;
                    case ".eps":
                        fName = "ft__0058_eps.png";
                        break;
                    case ".ps":
                        fName = "ft__0059_ps.png";
                        break;
                    case ".svg":
                        fName = "ft__0060_svg.png";
                        break;
                    case ".indd":
                        fName = "ft__0061_indd.png";
                        break;
                    case ".db":
                        fName = "ft__0062_db.png";
                        break;
                    case ".dbf":
                        fName = "ft__0063_dbf.png";
                        break;
                    case ".mdb":
                        fName = "ft__0064_mdb.png";
                        break;
                    case ".pdb":
                        fName = "ft__0065_pdb.png";
                        break;
                    case ".sql":
                        fName = "ft__0066_sql.png";
                        break;
                    case ".aacd":
                        fName = "ft__0067_aacd.png";
                        break;
                    case ".app":
                        fName = "ft__0068_app.png";
                        break;
                    case ".exe":
                        fName = "ft__0069_exe.png";
                        break;
                    case ".com":
                        fName = "ft__0070_com.png";
                        break;
                    case ".bat":
                        fName = "ft__0071_bat.png";
                        break;
                    case ".apk":
                        fName = "ft__0072_apk.png";
                        break;
                    case ".jar":
                        fName = "ft__0073_jar.png";
                        break;
                    case ".wsf":
                        fName = "ft__0074_wsf.png";
                        break;
                    case ".pif":
                        fName = "ft__0075_pif.png";
                        break;
                    case ".vb":
                        fName = "ft__0076_vb.png";
                        break;
                    case ".cgi":
                        fName = "ft__0077_cgi.png";
                        break;
                    case ".css":
                        fName = "ft__0078_css.png";
                        break;
                    case ".js":
                        fName = "ft__0079_js.png";
                        break;
                    case ".php":
                        fName = "ft__0080_php.png";
                        break;
                    case ".xhtml":
                        fName = "ft__0081_xhtml.png";
                        break;
                    case ".htm":
                        fName = "ft__0082_htm.png";
                        break;
                    case ".html":
                        fName = "ft__0083_html.png";
                        break;
                    case ".asp":
                        fName = "ft__0084_asp.png";
                        break;
                    case ".cer":
                        fName = "ft__0085_cer.png";
                        break;
                    case ".jsp":
                        fName = "ft__0086_jsp.png";
                        break;
                    case ".cfm":
                        fName = "ft__0087_cfm.png";
                        break;
                    case ".aspx":
                        fName = "ft__0088_aspx.png";
                        break;
                    case ".rss":
                        fName = "ft__0089_rss.png";
                        break;
                    case ".csr":
                        fName = "ft__0090_csr.png";
                        break;
                    case ".less":
                        fName = "ft__0091_less.png";
                        break;
                    case ".xml":
                        fName = "ft__0092_xml.png";
                        break;
                    case ".otf":
                        fName = "ft__0093_otf.png";
                        break;
                    case ".ttf":
                        fName = "ft__0094_ttf.png";
                        break;
                    case ".fon":
                        fName = "ft__0095_fon.png";
                        break;
                    case ".fnt":
                        fName = "ft__0096_fnt.png";
                        break;
                    case ".eot":
                        fName = "ft__0097_eot.png";
                        break;
                    case ".woff":
                        fName = "ft__0098_woff.png";
                        break;
                    case ".zip":
                        fName = "ft__0099_zip.png";
                        break;
                    case ".zipx":
                        fName = "ft__0100_zipx.png";
                        break;
                    case ".rar":
                        fName = "ft__0101_rar.png";
                        break;
                    case ".targ":
                        fName = "ft__0102_targ.png";
                        break;
                    case ".sitx":
                        fName = "ft__0103_sitx.png";
                        break;
                    case ".deb":
                        fName = "ft__0104_deb.png";
                        break;
                    case ".7z":
                        fName = "ft__0105_e_7z.png";
                        break;
                    case ".pkg":
                        fName = "ft__0106_pkg.png";
                        break;
                    case ".rmp":
                        fName = "ft__0107_rmp.png";
                        break;
                    case ".cbr":
                        fName = "ft__0108_cbr.png";
                        break;
                    case ".gz":
                        fName = "ft__0109_gz.png";
                        break;
                    case ".dmg":
                        fName = "ft__0110_dmg.png";
                        break;
                    case ".cue":
                        fName = "ft__0111_cue.png";
                        break;
                    case ".bin":
                        fName = "ft__0112_bin.png";
                        break;
                    case ".iso":
                        fName = "ft__0113_iso.png";
                        break;
                    case ".hdf":
                        fName = "ft__0114_hdf.png";
                        break;
                    case ".vcd":
                        fName = "ft__0115_vcd.png";
                        break;
                    case ".bak":
                        fName = "ft__0116_bak.png";
                        break;
                    case ".tmp":
                        fName = "ft__0117_tmp.png";
                        break;
                    case ".ics":
                        fName = "ft__0118_ics.png";
                        break;
                    case ".msi":
                        fName = "ft__0119_msi.png";
                        break;
                    case ".cfg":
                        fName = "ft__0120_cfg.png";
                        break;
                    case ".ini":
                        fName = "ft__0121_ini.png";
                        break;
                    case ".prf":
                        fName = "ft__0122_prf.png";
                        break;
                    case ".log":
                        fName = "ft__0123_log.png";
                        break;
                    case ".tar":
                        fName = "ft__0124_tar.png";
                        break;
                    case ".vcf":
                        fName = "ft__0125_vcf.png";
                        break;
                    case ".key":
                        fName = "ft__0126_key.png";
                        break;
                    case ".sdf":
                        fName = "ft__0127_sdf.png";
                        break;
                    case ".gbr":
                        fName = "ft__0128_gbr.png";
                        break;
                    case ".ged":
                        fName = "ft__0129_ged.png";
                        break;
                    // Unknown, upper-case and missing extensions all map to the generic image.
                    default:
                        fName = "generic_file.png";
                        break;
                }
            }
            return fName;
        }

        /// <summary>
        /// Looks the entry up in QueuedPath, a dictionary of keys with pending server tasks. An
        /// exact match returns at once with that task's message and a lock type mapped from its
        /// ServerTaskType. Only without one does a folder scan every queued key for those starting
        /// with its own key and report a PARENT lock. QueuedPath must not be null, and modifying it
        /// while the foreach runs breaks the enumeration.
        /// </summary>
        public LockResult IsLocked(Dictionary<String, LockedReason> QueuedPath)
        {

            LockResult lockedResult = new LockResult();
            // Default outcome: not locked, Message null and Type at its enum default value.
            lockedResult.IsLocked = false;

            // Exact match on the full key, including a folder's trailing slash, so 'docs' and
            // 'docs/' are different entries.
            if (QueuedPath.ContainsKey(key))
            {
                lockedResult.IsLocked = true;
                lockedResult.Message = QueuedPath[key].Message;

                // A ServerTaskType without a case here leaves Type at its default while IsLocked
                // is still true.
                switch (QueuedPath[key].Type)
                {
                    
                    case ServerTaskType.DELETE:
                        lockedResult.Type = FileLockType.DELETE;
                        break;
                    case ServerTaskType.NEW:
                        lockedResult.Type = FileLockType.NEW;
                        break;
                    case ServerTaskType.DOWNLOAD:
                        lockedResult.Type = FileLockType.DOWNLOAD;
                        break;
                    case ServerTaskType.MOVE:
                        lockedResult.Type = FileLockType.MOVE;
                        break;
                    case ServerTaskType.RENAME:
                        lockedResult.Type = FileLockType.RENAME;
                        break;
                }

                // Returning here keeps an exact lock's type and message from being replaced by
                // PARENT below.
                return lockedResult;
            }

            // A file with no exact match ends up unlocked. Only folders are checked for pending
            // work beneath them.
            if (IsFolder())
            {

                foreach (string qPath in QueuedPath.Keys)
                {

                    // Folder keys end in '/', so 'docs/' matches 'docs/a.txt' and 'docs/sub/' but
                    // not 'docs2/x'. The empty root key is a prefix of every string, so the root
                    // is locked whenever anything is queued. The loop has no break, and later
                    // matches rewrite the same three values.
                    if (qPath.StartsWith(key))
                    {

                        lockedResult.IsLocked = true;
                        // Fixed text; the queued entry's own LockedReason message is not used for
                        // parent locks.
                        lockedResult.Message = "L'elemento è bloccato da altre operazioni";
                        lockedResult.Type = FileLockType.PARENT;
                    }
                }
            }
            // PARENT if any queued key lies under this folder, otherwise the unlocked default set
            // at the top.
            return lockedResult;
        }


    }
}
