/*
 * Holds one queued file operation and turns it into the parameter object sent for that operation.
 * GetOperationRequestParam is the entry point. For a non-empty payload under "SecureVault/" that
 * has no DEK yet, it first replaces Data with its encrypted form under a fresh 32-byte key and
 * stores that key, passed through crypto.Encrypt with the BLManager singleton's EZPersonal value,
 * as DEK. It also takes IV from the start of the encrypted bytes and recomputes both hash strings
 * over them. It then fills the request from Path, PairedPathName, MD5HashHex, the extension lookup
 * in GetMimeType and the Base64 strings from GetDEKEncoded and GetIVEncoded. Because the node's
 * own properties are overwritten, the node carries the encrypted state forward and a repeated call
 * does not encrypt twice.
 */
using SecureDrive.Api.Interfaces;
using SecureDrive.BL.Manager;
using SecureDrive.Model.DeclareOperationRequest;
using SecureDrive.Model.Proof;
using System;
using System.IO;

namespace SecureDrive.BL.Classes
{
    /// <summary>
    /// Instances are mutable and contain no locking of their own. GetOperationRequestParam writes
    /// Data, DEK, IV, MD5HashHex, MD5HashBase64 and HeaderPrefix. After that call, the properties
    /// describe what was put into the request, which for vault uploads is no longer what the caller
    /// first stored.
    /// </summary>
    public class QueuedOperationNode
    {
        /// <summary>
        /// Backing field for IsLocked. It starts false for every new node and changes only through
        /// the property setter; no method in this class reads it.
        /// </summary>
        private bool _isLocked;
        /// <summary>
        /// Backing field for IsProcessed. It starts false and, like _isLocked, is touched only by
        /// its property.
        /// </summary>
        private bool _isProcessed;
        /// <summary>
        /// Supplied by the constructor and used only inside the SecureVault encryption block of
        /// GetOperationRequestParam, for key generation, encryption and hashing. A node built with
        /// a null instance fails there with NullReferenceException, while every other path through
        /// this class never dereferences it.
        /// </summary>
        private ICrypto crypto;

        #region Props

        /// <summary>
        /// Chooses the operation string written by GetOperationRequestParam: NEWFILE becomes "PUT",
        /// DELETE becomes "DELETE" and COPY becomes "COPY". Any other value leaves the request's
        /// operation as the new parameter object had it.
        /// </summary>
        public OperationType Operation { get; set; }
        /// <summary>
        /// Drives three separate decisions: the extension read by GetMimeType, the case-sensitive
        /// "SecureVault/" prefix test that turns on encryption and the service parameter lookup,
        /// and the pathname sent in the request. GetOperationRequestParam calls StartsWith on it in
        /// every case, so it must be non-null before that call.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Copied unchanged into paired_pathname for every operation type. Nothing here checks it
        /// against Operation, so a value set on a DELETE node is still sent.
        /// </summary>
        public string PairedPathName { get; set; }
        /// <summary>
        /// Null and empty arrays are handled alike: both give content_length 0 and skip encryption.
        /// For a vault path with no DEK, GetOperationRequestParam overwrites this property with the
        /// encrypted bytes, so the plaintext is gone from the node after that call.
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// Sent as content_md5. For vault uploads it is recomputed over the encrypted Data. For
        /// other paths it stays whatever the caller stored, and null passes through to the request
        /// as null.
        /// </summary>
        public string MD5HashHex { get; set; }
        /// <summary>
        /// base 64 encoded.
        /// </summary>
        public string MD5HashBase64 { get; set; }
        /// <summary>
        /// Filled from storage.metadata_prefix of the service parameters each time a SecureVault
        /// path is turned into a request and that lookup succeeds. A failed or incomplete lookup
        /// leaves the earlier value. The request object built in this class does not receive it.
        /// </summary>
        public string HeaderPrefix { get; set; }
        /// <summary>
        /// Encrypted
        /// </summary>
        public byte[] DEK { get; set; }
        /// <summary>
        /// For vault uploads, the first 16 bytes of the encrypted Data, copied right after
        /// encryption. It reaches the request only as Base64 through GetIVEncoded.
        /// </summary>
        public byte[] IV { get; set; }
        public ServerTask Task { get; set; }
        public SkipList FinalSkipList { get; set; }
        /// <summary>
        /// Plain read and write of _isLocked with no checks or side effects.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return this._isLocked;
            }
            set
            {
                this._isLocked = value;
            }
        }
        /// <summary>
        /// Plain read and write of _isProcessed with no checks or side effects.
        /// </summary>
        public bool IsProcessed
        {
            get
            {
                return this._isProcessed;
            }
            set
            {
                this._isProcessed = value;
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Only the crypto dependency is set. Every other property starts at its default: null
        /// references, false flags and the zero value of OperationType. Path, Data and Operation
        /// therefore have to be assigned before GetOperationRequestParam is called.
        /// </summary>
        public QueuedOperationNode(ICrypto crypto)
        {
            this.crypto = crypto;
        }

        #endregion
        #region Methods

        /// <summary>
        /// Finds the MIME string for Path's extension by running a long series of independent if
        /// tests, not an else-if chain. Every test is evaluated on every call, and each match
        /// overwrites mime_type, so when one extension appears in several tests the last of them
        /// decides the result. For example, ".zip" matches four tests and the method returns
        /// "application/x-compressed". An extension with no test, or a null Path, returns
        /// "application/unknown".
        /// </summary>
        public string GetMimeType()
        {
            #region MimeType

            // Returned unchanged for any extension no test names, such as ".docx" or ".webp". It
            // is also the result for a null Path, because the null-conditional call below leaves
            // ext null and null equals none of the literals.
            string mime_type = "application/unknown";
            // GetExtension keeps the leading dot; it is lower-cased before the tests below compare
            // with ==, so ".ZIP" or ".Jpg" match as ".zip" and ".jpg".
            string ext = System.IO.Path.GetExtension(this.Path)?.ToLowerInvariant();

            // GetExtension yields "" when no dot follows the last separator, so "Photos",
            // "Photos/" and "README" all land here as "text/directory". No later test compares
            // with "", so this value always survives to the return.
            if (ext == "")
            {
                mime_type = "text/directory";
            }
            // Every literal from here on starts with the dot and is lowercase, matching what
            // ToLowerInvariant leaves in ext. A literal written without the dot or with capitals
            // could never match.
            if (ext == ".zsh")
            {
                mime_type = "text/x-script.zsh";
            }
            if (ext == ".zoo")
            {
                mime_type = "application/octet-stream";
            }
            // ".zip" has four tests in a row; all four run for a .zip path, and only the value in
            // the last one, "application/x-compressed", is returned. To change what .zip yields,
            // change that last test or add a new one after it. Changing an earlier one has no
            // visible effect.
            if (ext == ".zip")
            {
                mime_type = "multipart/x-zip";
            }
            if (ext == ".zip")
            {
                mime_type = "application/zip";
            }
            if (ext == ".zip")
            {
                mime_type = "application/x-zip-compressed";
            }
            if (ext == ".zip")
            {
                mime_type = "application/x-compressed";
            }
            // ".z" matches this test and the next, ending at "application/x-compress". Because ==
            // compares whole strings, ".zip" and ".zoo" never enter these bodies.
            if (ext == ".z")
            {
                mime_type = "application/x-compressed";
            }
            if (ext == ".z")
            {
                mime_type = "application/x-compress";
            }
            // ".xyz" and ".pdb" both end at "chemical/x-pdb", each through a single test.
            if (ext == ".xyz")
            {
                mime_type = "chemical/x-pdb";
            }
            if (ext == ".xwd")
            {
                mime_type = "image/x-xwindowdump";
            }
            // ".xwd" passes through "image/x-xwindowdump" and ends at "image/x-xwd".
            if (ext == ".xwd")
            {
                mime_type = "image/x-xwd";
            }
            if (ext == ".xsr")
            {
                mime_type = "video/x-amt-showrun";
            }
            // The extension literal contains a hyphen. GetExtension returns everything from the
            // last dot, so "scan.x-png" gives ".x-png", which maps to "image/png", the same result
            // ".png" gets.
            if (ext == ".x-png")
            {
                mime_type = "image/png";
            }
            if (ext == ".xpm")
            {
                mime_type = "image/x-xpixmap";
            }
            // ".xpm" ends at "image/xpm" after first setting "image/x-xpixmap". ".pm" also sets
            // "image/x-xpixmap" first but is later overwritten with a different value.
            if (ext == ".xpm")
            {
                mime_type = "image/xpm";
            }
            if (ext == ".xpix")
            {
                mime_type = "application/x-vnd.ls-xpix";
            }
            if (ext == ".xmz")
            {
                mime_type = "xgl/movie";
            }
            // ".xml" matches two tests, so "text/xml" is replaced and the method returns
            // "application/xml".
            if (ext == ".xml")
            {
                mime_type = "text/xml";
            }
            if (ext == ".xml")
            {
                mime_type = "application/xml";
            }
            if (ext == ".xm")
            {
                mime_type = "audio/xm";
            }
            // Each spreadsheet-style extension from ".xlw" down to ".xl" has its own run of tests.
            // In every one of those runs the last assignment is "application/excel", so all of
            // them return that same value whatever the earlier lines in the run say. ".xlsx" is
            // not among them and falls back to "application/unknown".
            if (ext == ".xlw")
            {
                mime_type = "application/x-msexcel";
            }
            if (ext == ".xlw")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xlw")
            {
                mime_type = "application/vnd.ms-excel";
            }
            if (ext == ".xlw")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xlv")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xlv")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xlt")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xlt")
            {
                mime_type = "application/excel";
            }
            // Worked case: "Budget.XLS" lowers to ".xls", which sets "application/x-msexcel", then
            // "application/x-excel", then "application/vnd.ms-excel", and finally
            // "application/excel", which is returned.
            if (ext == ".xls")
            {
                mime_type = "application/x-msexcel";
            }
            if (ext == ".xls")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xls")
            {
                mime_type = "application/vnd.ms-excel";
            }
            if (ext == ".xls")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xlm")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xlm")
            {
                mime_type = "application/vnd.ms-excel";
            }
            if (ext == ".xlm")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xll")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xll")
            {
                mime_type = "application/vnd.ms-excel";
            }
            if (ext == ".xll")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xlk")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xlk")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xld")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xld")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xlc")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xlc")
            {
                mime_type = "application/vnd.ms-excel";
            }
            if (ext == ".xlc")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xlb")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xlb")
            {
                mime_type = "application/vnd.ms-excel";
            }
            if (ext == ".xlb")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xla")
            {
                mime_type = "application/x-msexcel";
            }
            if (ext == ".xla")
            {
                mime_type = "application/x-excel";
            }
            if (ext == ".xla")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xl")
            {
                mime_type = "application/excel";
            }
            if (ext == ".xif")
            {
                mime_type = "image/vnd.xiff";
            }
            if (ext == ".xgz")
            {
                mime_type = "xgl/drawing";
            }
            if (ext == ".xdr")
            {
                mime_type = "video/x-amt-demorun";
            }
            // ".xbm" runs through three tests and ends at "image/xbm".
            if (ext == ".xbm")
            {
                mime_type = "image/x-xbm";
            }
            if (ext == ".xbm")
            {
                mime_type = "image/x-xbitmap";
            }
            if (ext == ".xbm")
            {
                mime_type = "image/xbm";
            }
            if (ext == ".wtk")
            {
                mime_type = "application/x-wintalk";
            }
            if (ext == ".wsrc")
            {
                mime_type = "application/x-wais-source";
            }
            if (ext == ".wsc")
            {
                mime_type = "text/scriplet";
            }
            // ".wrz" ends at "model/vrml" after two tests. ".wrl", tested three times next, goes
            // one step further and ends at "application/x-world".
            if (ext == ".wrz")
            {
                mime_type = "x-world/x-vrml";
            }
            if (ext == ".wrz")
            {
                mime_type = "model/vrml";
            }
            if (ext == ".wrl")
            {
                mime_type = "x-world/x-vrml";
            }
            if (ext == ".wrl")
            {
                mime_type = "model/vrml";
            }
            if (ext == ".wrl")
            {
                mime_type = "application/x-world";
            }
            // ".wri" sets "application/x-wri" and then "application/mswrite", which is returned.
            if (ext == ".wri")
            {
                mime_type = "application/x-wri";
            }
            if (ext == ".wri")
            {
                mime_type = "application/mswrite";
            }
            if (ext == ".wq1")
            {
                mime_type = "application/x-lotus";
            }
            // ".wpd" ends at "application/wordperfect", the same final value as ".wp6", ".wp5" and
            // ".wp".
            if (ext == ".wpd")
            {
                mime_type = "application/x-wpwin";
            }
            if (ext == ".wpd")
            {
                mime_type = "application/wordperfect";
            }
            if (ext == ".wp6")
            {
                mime_type = "application/wordperfect";
            }
            // ".wp5" first gets "application/wordperfect6.0" and then "application/wordperfect".
            // ".w60", with its single test further down, keeps "application/wordperfect6.0".
            if (ext == ".wp5")
            {
                mime_type = "application/wordperfect6.0";
            }
            if (ext == ".wp5")
            {
                mime_type = "application/wordperfect";
            }
            if (ext == ".wp")
            {
                mime_type = "application/wordperfect";
            }
            // ".word", ".wiz", ".w6w", ".dot" and ".doc" each have one test, and all of them give
            // "application/msword".
            if (ext == ".word")
            {
                mime_type = "application/msword";
            }
            if (ext == ".wmlsc")
            {
                mime_type = "application/vnd.wap.wmlscriptc";
            }
            if (ext == ".wmls")
            {
                mime_type = "text/vnd.wap.wmlscript";
            }
            if (ext == ".wmlc")
            {
                mime_type = "application/vnd.wap.wmlc";
            }
            if (ext == ".wml")
            {
                mime_type = "text/vnd.wap.wml";
            }
            if (ext == ".wmf")
            {
                mime_type = "windows/metafile";
            }
            if (ext == ".wk1")
            {
                mime_type = "application/x-123";
            }
            if (ext == ".wiz")
            {
                mime_type = "application/msword";
            }
            if (ext == ".web")
            {
                mime_type = "application/vnd.xara";
            }
            if (ext == ".wbmp")
            {
                mime_type = "image/vnd.wap.wbmp";
            }
            if (ext == ".wb1")
            {
                mime_type = "application/x-qpro";
            }
            // ".wav" ends at "audio/wav" after first setting "audio/x-wav".
            if (ext == ".wav")
            {
                mime_type = "audio/x-wav";
            }
            if (ext == ".wav")
            {
                mime_type = "audio/wav";
            }
            if (ext == ".w6w")
            {
                mime_type = "application/msword";
            }
            if (ext == ".w61")
            {
                mime_type = "application/wordperfect6.1";
            }
            if (ext == ".w60")
            {
                mime_type = "application/wordperfect6.0";
            }
            // ".vsw", ".vst" and ".vsd" each have one test, all giving "application/x-visio".
            if (ext == ".vsw")
            {
                mime_type = "application/x-visio";
            }
            if (ext == ".vst")
            {
                mime_type = "application/x-visio";
            }
            if (ext == ".vsd")
            {
                mime_type = "application/x-visio";
            }
            if (ext == ".vrt")
            {
                mime_type = "x-world/x-vrt";
            }
            // ".vrml" has three tests and ends at "application/x-vrml", a different result from
            // ".wrl" and ".wrz".
            if (ext == ".vrml")
            {
                mime_type = "x-world/x-vrml";
            }
            if (ext == ".vrml")
            {
                mime_type = "model/vrml";
            }
            if (ext == ".vrml")
            {
                mime_type = "application/x-vrml";
            }
            if (ext == ".vql")
            {
                mime_type = "audio/x-twinvq-plugin";
            }
            if (ext == ".vqf")
            {
                mime_type = "audio/x-twinvq";
            }
            if (ext == ".vqe")
            {
                mime_type = "audio/x-twinvq-plugin";
            }
            if (ext == ".vox")
            {
                mime_type = "audio/voxware";
            }
            if (ext == ".vos")
            {
                mime_type = "video/vosaic";
            }
            // ".voc" ends at "audio/voc" after "audio/x-voc".
            if (ext == ".voc")
            {
                mime_type = "audio/x-voc";
            }
            if (ext == ".voc")
            {
                mime_type = "audio/voc";
            }
            if (ext == ".vmf")
            {
                mime_type = "application/vocaltec-media-file";
            }
            if (ext == ".vmd")
            {
                mime_type = "application/vocaltec-media-desc";
            }
            // ".vivo" and ".viv" each set "video/vnd.vivo" and then "video/vivo", so both return
            // "video/vivo".
            if (ext == ".vivo")
            {
                mime_type = "video/vnd.vivo";
            }
            if (ext == ".vivo")
            {
                mime_type = "video/vivo";
            }
            if (ext == ".viv")
            {
                mime_type = "video/vnd.vivo";
            }
            if (ext == ".viv")
            {
                mime_type = "video/vivo";
            }
            if (ext == ".vew")
            {
                mime_type = "application/groupwise";
            }
            if (ext == ".vdo")
            {
                mime_type = "video/vdo";
            }
            if (ext == ".vda")
            {
                mime_type = "application/vda";
            }
            if (ext == ".vcs")
            {
                mime_type = "text/x-vcalendar";
            }
            if (ext == ".vcd")
            {
                mime_type = "application/x-cdlink";
            }
            if (ext == ".uue")
            {
                mime_type = "text/x-uuencode";
            }
            // ".uu" ends at "application/octet-stream", while ".uue", with a single test, stays
            // "text/x-uuencode".
            if (ext == ".uu")
            {
                mime_type = "text/x-uuencode";
            }
            if (ext == ".uu")
            {
                mime_type = "application/octet-stream";
            }
            // ".ustar" ends at "application/x-ustar" after "multipart/x-ustar".
            if (ext == ".ustar")
            {
                mime_type = "multipart/x-ustar";
            }
            if (ext == ".ustar")
            {
                mime_type = "application/x-ustar";
            }
            if (ext == ".uris")
            {
                mime_type = "text/uri-list";
            }
            if (ext == ".uri")
            {
                mime_type = "text/uri-list";
            }
            if (ext == ".unv")
            {
                mime_type = "application/i-deas";
            }
            if (ext == ".unis")
            {
                mime_type = "text/uri-list";
            }
            if (ext == ".uni")
            {
                mime_type = "text/uri-list";
            }
            if (ext == ".uil")
            {
                mime_type = "text/x-uil";
            }
            // ".txt" has one test and returns "text/plain". ".text" does not share this result,
            // because its last test sets "application/plain".
            if (ext == ".txt")
            {
                mime_type = "text/plain";
            }
            if (ext == ".turbot")
            {
                mime_type = "image/florian";
            }
            if (ext == ".tsv")
            {
                mime_type = "text/tab-separated-values";
            }
            // ".tsp" ends at "application/dsptype", so the "audio/tsplayer" value set just before
            // it is never returned.
            if (ext == ".tsp")
            {
                mime_type = "audio/tsplayer";
            }
            if (ext == ".tsp")
            {
                mime_type = "application/dsptype";
            }
            if (ext == ".tsi")
            {
                mime_type = "audio/tsp-audio";
            }
            if (ext == ".tr")
            {
                mime_type = "application/x-troff";
            }
            // ".tiff" and ".tif" each set "image/x-tiff" and then "image/tiff", so both return
            // "image/tiff".
            if (ext == ".tiff")
            {
                mime_type = "image/x-tiff";
            }
            if (ext == ".tiff")
            {
                mime_type = "image/tiff";
            }
            if (ext == ".tif")
            {
                mime_type = "image/x-tiff";
            }
            if (ext == ".tif")
            {
                mime_type = "image/tiff";
            }
            // ".tgz" ends at "application/gnutar". A name such as "backup.tar.gz" does not reach
            // these tests, because GetExtension gives ".gz" for it.
            if (ext == ".tgz")
            {
                mime_type = "application/x-compressed";
            }
            if (ext == ".tgz")
            {
                mime_type = "application/gnutar";
            }
            // ".text" ends at "application/plain" after "text/plain".
            if (ext == ".text")
            {
                mime_type = "text/plain";
            }
            if (ext == ".text")
            {
                mime_type = "application/plain";
            }
            if (ext == ".texinfo")
            {
                mime_type = "application/x-texinfo";
            }
            if (ext == ".texi")
            {
                mime_type = "application/x-texinfo";
            }
            if (ext == ".tex")
            {
                mime_type = "application/x-tex";
            }
            if (ext == ".tcsh")
            {
                mime_type = "text/x-script.tcsh";
            }
            // ".tcl" ends at "application/x-tcl".
            if (ext == ".tcl")
            {
                mime_type = "text/x-script.tcl";
            }
            if (ext == ".tcl")
            {
                mime_type = "application/x-tcl";
            }
            if (ext == ".tbk")
            {
                mime_type = "application/x-tbook";
            }
            if (ext == ".tbk")
            {
                mime_type = "application/toolbook";
            }
            // ".tar" has a single test, so "application/x-tar" is returned as set.
            if (ext == ".tar")
            {
                mime_type = "application/x-tar";
            }
            if (ext == ".talk")
            {
                mime_type = "text/x-speech";
            }
            if (ext == ".t")
            {
                mime_type = "application/x-troff";
            }
            if (ext == ".swf")
            {
                mime_type = "application/x-shockwave-flash";
            }
            // ".svr" ends at "application/x-world", the same final value as ".wrl".
            if (ext == ".svr")
            {
                mime_type = "x-world/x-svr";
            }
            if (ext == ".svr")
            {
                mime_type = "application/x-world";
            }
            // ".svf" ends at "image/vnd.dwg" after "image/x-dwg".
            if (ext == ".svf")
            {
                mime_type = "image/x-dwg";
            }
            if (ext == ".svf")
            {
                mime_type = "image/vnd.dwg";
            }
            if (ext == ".sv4crc")
            {
                mime_type = "application/x-sv4crc";
            }
            if (ext == ".sv4cpio")
            {
                mime_type = "application/x-sv4cpio";
            }
            if (ext == ".stp")
            {
                mime_type = "application/step";
            }
            // ".stl" runs through three tests and returns "application/sla".
            if (ext == ".stl")
            {
                mime_type = "application/x-navistyle";
            }
            if (ext == ".stl")
            {
                mime_type = "application/vnd.ms-pki.stl";
            }
            if (ext == ".stl")
            {
                mime_type = "application/sla";
            }
            if (ext == ".step")
            {
                mime_type = "application/step";
            }
            if (ext == ".sst")
            {
                mime_type = "application/vnd.ms-pki.certstore";
            }
            if (ext == ".ssm")
            {
                mime_type = "application/streamingmedia";
            }
            if (ext == ".ssi")
            {
                mime_type = "text/x-server-parsed-html";
            }
            if (ext == ".src")
            {
                mime_type = "application/x-wais-source";
            }
            if (ext == ".sprite")
            {
                mime_type = "application/x-sprite";
            }
            if (ext == ".spr")
            {
                mime_type = "application/x-sprite";
            }
            if (ext == ".spl")
            {
                mime_type = "application/futuresplash";
            }
            // ".spc" ends at "application/x-pkcs7-certificates", so the "text/x-speech" set just
            // before is replaced. ".talk", with one test, keeps "text/x-speech".
            if (ext == ".spc")
            {
                mime_type = "text/x-speech";
            }
            if (ext == ".spc")
            {
                mime_type = "application/x-pkcs7-certificates";
            }
            if (ext == ".sol")
            {
                mime_type = "application/solids";
            }
            // ".snd" ends at "audio/basic", the same final value ".au" reaches.
            if (ext == ".snd")
            {
                mime_type = "audio/x-adpcm";
            }
            if (ext == ".snd")
            {
                mime_type = "audio/basic";
            }
            if (ext == ".smil")
            {
                mime_type = "application/smil";
            }
            if (ext == ".smi")
            {
                mime_type = "application/smil";
            }
            if (ext == ".sl")
            {
                mime_type = "application/x-seelogo";
            }
            if (ext == ".skt")
            {
                mime_type = "application/x-koan";
            }
            if (ext == ".skp")
            {
                mime_type = "application/x-koan";
            }
            if (ext == ".skm")
            {
                mime_type = "application/x-koan";
            }
            if (ext == ".skd")
            {
                mime_type = "application/x-koan";
            }
            // ".sit" ends at "application/x-sit".
            if (ext == ".sit")
            {
                mime_type = "application/x-stuffit";
            }
            if (ext == ".sit")
            {
                mime_type = "application/x-sit";
            }
            if (ext == ".sid")
            {
                mime_type = "audio/x-psid";
            }
            // ".shtml" ends at "text/html". ".ssi", with a single test, keeps
            // "text/x-server-parsed-html".
            if (ext == ".shtml")
            {
                mime_type = "text/x-server-parsed-html";
            }
            if (ext == ".shtml")
            {
                mime_type = "text/html";
            }
            // ".shar" ends at "application/x-bsh" after "application/x-shar".
            if (ext == ".shar")
            {
                mime_type = "application/x-shar";
            }
            if (ext == ".shar")
            {
                mime_type = "application/x-bsh";
            }
            // ".sh" runs four tests and ends at "application/x-bsh", so ".sh", ".shar" and ".bsh"
            // all return the same string.
            if (ext == ".sh")
            {
                mime_type = "text/x-script.sh";
            }
            if (ext == ".sh")
            {
                mime_type = "application/x-shar";
            }
            if (ext == ".sh")
            {
                mime_type = "application/x-sh";
            }
            if (ext == ".sh")
            {
                mime_type = "application/x-bsh";
            }
            // ".sgml" and ".sgm" each end at "text/sgml" after "text/x-sgml".
            if (ext == ".sgml")
            {
                mime_type = "text/x-sgml";
            }
            if (ext == ".sgml")
            {
                mime_type = "text/sgml";
            }
            if (ext == ".sgm")
            {
                mime_type = "text/x-sgml";
            }
            if (ext == ".sgm")
            {
                mime_type = "text/sgml";
            }
            if (ext == ".set")
            {
                mime_type = "application/set";
            }
            // ".sea" ends at "application/sea", and ".sdp" just below ends at "application/sdp",
            // each replacing an "x-" value.
            if (ext == ".sea")
            {
                mime_type = "application/x-sea";
            }
            if (ext == ".sea")
            {
                mime_type = "application/sea";
            }
            if (ext == ".sdr")
            {
                mime_type = "application/sounder";
            }
            if (ext == ".sdp")
            {
                mime_type = "application/x-sdp";
            }
            if (ext == ".sdp")
            {
                mime_type = "application/sdp";
            }
            if (ext == ".sdml")
            {
                mime_type = "text/plain";
            }
            // ".scm" runs four tests with unrelated values and returns the last,
            // "application/x-lotusscreencam".
            if (ext == ".scm")
            {
                mime_type = "video/x-scm";
            }
            if (ext == ".scm")
            {
                mime_type = "text/x-script.scheme";
            }
            if (ext == ".scm")
            {
                mime_type = "text/x-script.guile";
            }
            if (ext == ".scm")
            {
                mime_type = "application/x-lotusscreencam";
            }
            if (ext == ".sbk")
            {
                mime_type = "application/x-tbook";
            }
            if (ext == ".saveme")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".s3m")
            {
                mime_type = "audio/s3m";
            }
            if (ext == ".s")
            {
                mime_type = "text/x-asm";
            }
            if (ext == ".rv")
            {
                mime_type = "video/vnd.rn-realvideo";
            }
            // ".rtx" ends at "application/rtf". ".rtf", tested three times next, ends at the same
            // "application/rtf".
            if (ext == ".rtx")
            {
                mime_type = "text/richtext";
            }
            if (ext == ".rtx")
            {
                mime_type = "application/rtf";
            }
            if (ext == ".rtf")
            {
                mime_type = "text/richtext";
            }
            if (ext == ".rtf")
            {
                mime_type = "application/x-rtf";
            }
            if (ext == ".rtf")
            {
                mime_type = "application/rtf";
            }
            // ".rt" ends at "text/richtext", so it does not share the ".rtf" result.
            if (ext == ".rt")
            {
                mime_type = "text/vnd.rn-realtext";
            }
            if (ext == ".rt")
            {
                mime_type = "text/richtext";
            }
            if (ext == ".rpm")
            {
                mime_type = "audio/x-pn-realaudio-plugin";
            }
            if (ext == ".rp")
            {
                mime_type = "image/vnd.rn-realpix";
            }
            if (ext == ".roff")
            {
                mime_type = "application/x-troff";
            }
            if (ext == ".rnx")
            {
                mime_type = "application/vnd.rn-realplayer";
            }
            if (ext == ".rng")
            {
                mime_type = "application/vnd.nokia.ringing-tone";
            }
            if (ext == ".rng")
            {
                mime_type = "application/ringing-tones";
            }
            // ".rmp" ends at "audio/x-pn-realaudio". ".rm" below ends at
            // "application/vnd.rn-realmedia" rather than the audio value it sets first.
            if (ext == ".rmp")
            {
                mime_type = "audio/x-pn-realaudio-plugin";
            }
            if (ext == ".rmp")
            {
                mime_type = "audio/x-pn-realaudio";
            }
            if (ext == ".rmm")
            {
                mime_type = "audio/x-pn-realaudio";
            }
            if (ext == ".rmi")
            {
                mime_type = "audio/mid";
            }
            if (ext == ".rm")
            {
                mime_type = "audio/x-pn-realaudio";
            }
            if (ext == ".rm")
            {
                mime_type = "application/vnd.rn-realmedia";
            }
            if (ext == ".rgb")
            {
                mime_type = "image/x-rgb";
            }
            if (ext == ".rf")
            {
                mime_type = "image/vnd.rn-realflash";
            }
            if (ext == ".rexx")
            {
                mime_type = "text/x-script.rexx";
            }
            if (ext == ".rast")
            {
                mime_type = "image/cmu-raster";
            }
            // ".ras" ends at "application/x-cmu-raster" after three tests. ".rast", just above,
            // has a single test and keeps "image/cmu-raster".
            if (ext == ".ras")
            {
                mime_type = "image/x-cmu-raster";
            }
            if (ext == ".ras")
            {
                mime_type = "image/cmu-raster";
            }
            if (ext == ".ras")
            {
                mime_type = "application/x-cmu-raster";
            }
            if (ext == ".ram")
            {
                mime_type = "audio/x-pn-realaudio";
            }
            // ".ra" runs three tests and ends at "audio/x-pn-realaudio", the same final value as
            // ".ram" and ".rmp".
            if (ext == ".ra")
            {
                mime_type = "audio/x-realaudio";
            }
            if (ext == ".ra")
            {
                mime_type = "audio/x-pn-realaudio-plugin";
            }
            if (ext == ".ra")
            {
                mime_type = "audio/x-pn-realaudio";
            }
            if (ext == ".qtif")
            {
                mime_type = "image/x-quicktime";
            }
            if (ext == ".qti")
            {
                mime_type = "image/x-quicktime";
            }
            if (ext == ".qtc")
            {
                mime_type = "video/x-qtc";
            }
            if (ext == ".qt")
            {
                mime_type = "video/quicktime";
            }
            if (ext == ".qif")
            {
                mime_type = "image/x-quicktime";
            }
            if (ext == ".qd3d")
            {
                mime_type = "x-world/x-3dmf";
            }
            if (ext == ".qd3")
            {
                mime_type = "x-world/x-3dmf";
            }
            if (ext == ".qcp")
            {
                mime_type = "audio/vnd.qcelp";
            }
            if (ext == ".pyc")
            {
                mime_type = "application/x-bytecode.python";
            }
            if (ext == ".py")
            {
                mime_type = "text/x-script.phyton";
            }
            if (ext == ".pwz")
            {
                mime_type = "application/vnd.ms-powerpoint";
            }
            if (ext == ".pvu")
            {
                mime_type = "paleovu/x-pv";
            }
            if (ext == ".psd")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".ps")
            {
                mime_type = "application/postscript";
            }
            if (ext == ".prt")
            {
                mime_type = "application/pro_eng";
            }
            if (ext == ".pre")
            {
                mime_type = "application/x-freelance";
            }
            if (ext == ".ppz")
            {
                mime_type = "application/mspowerpoint";
            }
            // ".ppt" runs four tests and ends at "application/mspowerpoint". ".pps" and ".pot"
            // reach the same value. ".ppa" and ".pwz" have single tests that stay
            // "application/vnd.ms-powerpoint".
            if (ext == ".ppt")
            {
                mime_type = "application/x-mspowerpoint";
            }
            if (ext == ".ppt")
            {
                mime_type = "application/vnd.ms-powerpoint";
            }
            if (ext == ".ppt")
            {
                mime_type = "application/powerpoint";
            }
            if (ext == ".ppt")
            {
                mime_type = "application/mspowerpoint";
            }
            if (ext == ".pps")
            {
                mime_type = "application/vnd.ms-powerpoint";
            }
            if (ext == ".pps")
            {
                mime_type = "application/mspowerpoint";
            }
            if (ext == ".ppm")
            {
                mime_type = "image/x-portable-pixmap";
            }
            if (ext == ".ppa")
            {
                mime_type = "application/vnd.ms-powerpoint";
            }
            if (ext == ".pov")
            {
                mime_type = "model/x-pov";
            }
            if (ext == ".pot")
            {
                mime_type = "application/vnd.ms-powerpoint";
            }
            if (ext == ".pot")
            {
                mime_type = "application/mspowerpoint";
            }
            // ".pnm" ends at "application/x-portable-anymap" after the image value.
            if (ext == ".pnm")
            {
                mime_type = "image/x-portable-anymap";
            }
            if (ext == ".pnm")
            {
                mime_type = "application/x-portable-anymap";
            }
            // ".png" has one test. With ".x-png" it is one of two extensions here that return
            // "image/png".
            if (ext == ".png")
            {
                mime_type = "image/png";
            }
            if (ext == ".pm5")
            {
                mime_type = "application/x-pagemaker";
            }
            if (ext == ".pm4")
            {
                mime_type = "application/x-pagemaker";
            }
            // ".pm" first sets "image/x-xpixmap" and then "text/x-script.perl-module", which is
            // returned.
            if (ext == ".pm")
            {
                mime_type = "image/x-xpixmap";
            }
            if (ext == ".pm")
            {
                mime_type = "text/x-script.perl-module";
            }
            if (ext == ".plx")
            {
                mime_type = "application/x-pixclscript";
            }
            // ".pl" ends at "text/plain" after the script type is set.
            if (ext == ".pl")
            {
                mime_type = "text/x-script.perl";
            }
            if (ext == ".pl")
            {
                mime_type = "text/plain";
            }
            if (ext == ".pko")
            {
                mime_type = "application/vnd.ms-pki.pko";
            }
            if (ext == ".pkg")
            {
                mime_type = "application/x-newton-compatible-pkg";
            }
            if (ext == ".pict")
            {
                mime_type = "image/pict";
            }
            if (ext == ".pic")
            {
                mime_type = "image/pict";
            }
            // ".pgm" sets two spellings in turn and returns "image/x-portable-graymap".
            if (ext == ".pgm")
            {
                mime_type = "image/x-portable-greymap";
            }
            if (ext == ".pgm")
            {
                mime_type = "image/x-portable-graymap";
            }
            if (ext == ".pfunk")
            {
                mime_type = "audio/make.my.funk";
            }
            if (ext == ".pfunk")
            {
                mime_type = "audio/make";
            }
            if (ext == ".pdf")
            {
                mime_type = "application/pdf";
            }
            if (ext == ".pdb")
            {
                mime_type = "chemical/x-pdb";
            }
            if (ext == ".pcx")
            {
                mime_type = "image/x-pcx";
            }
            if (ext == ".pct")
            {
                mime_type = "image/x-pict";
            }
            // ".pcl" ends at "application/vnd.hp-pcl".
            if (ext == ".pcl")
            {
                mime_type = "application/x-pcl";
            }
            if (ext == ".pcl")
            {
                mime_type = "application/vnd.hp-pcl";
            }
            if (ext == ".pbm")
            {
                mime_type = "image/x-portable-bitmap";
            }
            if (ext == ".pas")
            {
                mime_type = "text/pascal";
            }
            if (ext == ".part")
            {
                mime_type = "application/pro_eng";
            }
            if (ext == ".p7s")
            {
                mime_type = "application/pkcs7-signature";
            }
            if (ext == ".p7r")
            {
                mime_type = "application/x-pkcs7-certreqresp";
            }
            // ".p7m" and ".p7c" each set "application/x-pkcs7-mime" and then
            // "application/pkcs7-mime", so both return the latter.
            if (ext == ".p7m")
            {
                mime_type = "application/x-pkcs7-mime";
            }
            if (ext == ".p7m")
            {
                mime_type = "application/pkcs7-mime";
            }
            if (ext == ".p7c")
            {
                mime_type = "application/x-pkcs7-mime";
            }
            if (ext == ".p7c")
            {
                mime_type = "application/pkcs7-mime";
            }
            if (ext == ".p7a")
            {
                mime_type = "application/x-pkcs7-signature";
            }
            // ".p12" ends at "application/pkcs-12", and ".p10" below ends at "application/pkcs10".
            if (ext == ".p12")
            {
                mime_type = "application/x-pkcs12";
            }
            if (ext == ".p12")
            {
                mime_type = "application/pkcs-12";
            }
            if (ext == ".p10")
            {
                mime_type = "application/x-pkcs10";
            }
            if (ext == ".p10")
            {
                mime_type = "application/pkcs10";
            }
            if (ext == ".p")
            {
                mime_type = "text/x-pascal";
            }
            if (ext == ".omcr")
            {
                mime_type = "application/x-omcregerator";
            }
            if (ext == ".omcd")
            {
                mime_type = "application/x-omcdatamaker";
            }
            if (ext == ".omc")
            {
                mime_type = "application/x-omc";
            }
            if (ext == ".oda")
            {
                mime_type = "application/oda";
            }
            if (ext == ".o")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".nvd")
            {
                mime_type = "application/x-navidoc";
            }
            if (ext == ".nsc")
            {
                mime_type = "application/x-conference";
            }
            if (ext == ".nix")
            {
                mime_type = "application/x-mix-transfer";
            }
            if (ext == ".niff")
            {
                mime_type = "image/x-niff";
            }
            if (ext == ".nif")
            {
                mime_type = "image/x-niff";
            }
            if (ext == ".ncm")
            {
                mime_type = "application/vnd.nokia.configuration-message";
            }
            if (ext == ".nc")
            {
                mime_type = "application/x-netcdf";
            }
            if (ext == ".naplps")
            {
                mime_type = "image/naplps";
            }
            if (ext == ".nap")
            {
                mime_type = "image/naplps";
            }
            if (ext == ".mzz")
            {
                mime_type = "application/x-vnd.audioexplosion.mzz";
            }
            if (ext == ".my")
            {
                mime_type = "audio/make";
            }
            if (ext == ".mv")
            {
                mime_type = "video/x-sgi-movie";
            }
            if (ext == ".ms")
            {
                mime_type = "application/x-troff-ms";
            }
            if (ext == ".mrc")
            {
                mime_type = "application/marc";
            }
            if (ext == ".mpx")
            {
                mime_type = "application/x-project";
            }
            if (ext == ".mpv")
            {
                mime_type = "application/x-project";
            }
            if (ext == ".mpt")
            {
                mime_type = "application/x-project";
            }
            if (ext == ".mpp")
            {
                mime_type = "application/vnd.ms-project";
            }
            if (ext == ".mpga")
            {
                mime_type = "audio/mpeg";
            }
            // Order decides between two opposite pairs. ".mpg" sets audio and then video and
            // returns "video/mpeg", while ".mpa" below sets video and then audio and returns
            // "audio/mpeg".
            if (ext == ".mpg")
            {
                mime_type = "audio/mpeg";
            }
            if (ext == ".mpg")
            {
                mime_type = "video/mpeg";
            }
            if (ext == ".mpeg")
            {
                mime_type = "video/mpeg";
            }
            if (ext == ".mpe")
            {
                mime_type = "video/mpeg";
            }
            if (ext == ".mpc")
            {
                mime_type = "application/x-project";
            }
            if (ext == ".mpa")
            {
                mime_type = "video/mpeg";
            }
            if (ext == ".mpa")
            {
                mime_type = "audio/mpeg";
            }
            // ".mp3" runs four tests and returns "audio/mpeg3". The two video values set first
            // never leave the method.
            if (ext == ".mp3")
            {
                mime_type = "video/x-mpeg";
            }
            if (ext == ".mp3")
            {
                mime_type = "video/mpeg";
            }
            if (ext == ".mp3")
            {
                mime_type = "audio/x-mpeg-3";
            }
            if (ext == ".mp3")
            {
                mime_type = "audio/mpeg3";
            }
            // ".mp2" runs five tests and returns the last, "audio/mpeg".
            if (ext == ".mp2")
            {
                mime_type = "video/x-mpeq2a";
            }
            if (ext == ".mp2")
            {
                mime_type = "video/x-mpeg";
            }
            if (ext == ".mp2")
            {
                mime_type = "video/mpeg";
            }
            if (ext == ".mp2")
            {
                mime_type = "audio/x-mpeg";
            }
            if (ext == ".mp2")
            {
                mime_type = "audio/mpeg";
            }
            if (ext == ".movie")
            {
                mime_type = "video/x-sgi-movie";
            }
            if (ext == ".mov")
            {
                mime_type = "video/quicktime";
            }
            if (ext == ".moov")
            {
                mime_type = "video/quicktime";
            }
            // ".mod" ends at "audio/mod".
            if (ext == ".mod")
            {
                mime_type = "audio/x-mod";
            }
            if (ext == ".mod")
            {
                mime_type = "audio/mod";
            }
            if (ext == ".mme")
            {
                mime_type = "application/base64";
            }
            // ".mm" ends at "application/base64", the same value ".mme" gets from its single test.
            if (ext == ".mm")
            {
                mime_type = "application/x-meme";
            }
            if (ext == ".mm")
            {
                mime_type = "application/base64";
            }
            if (ext == ".mjpg")
            {
                mime_type = "video/x-motion-jpeg";
            }
            if (ext == ".mjf")
            {
                mime_type = "audio/x-vnd.audioexplosion.mjuicemediafile";
            }
            // ".mime" ends at "message/rfc822", the value ".mhtml" and ".mht" also return.
            if (ext == ".mime")
            {
                mime_type = "www/mime";
            }
            if (ext == ".mime")
            {
                mime_type = "message/rfc822";
            }
            // ".mif" ends at "application/x-frame".
            if (ext == ".mif")
            {
                mime_type = "application/x-mif";
            }
            if (ext == ".mif")
            {
                mime_type = "application/x-frame";
            }
            // ".midi" runs six tests and returns "application/x-midi". ".mid" repeats the same six
            // values in the same order and returns the same string.
            if (ext == ".midi")
            {
                mime_type = "x-music/x-midi";
            }
            if (ext == ".midi")
            {
                mime_type = "music/crescendo";
            }
            if (ext == ".midi")
            {
                mime_type = "audio/x-midi";
            }
            if (ext == ".midi")
            {
                mime_type = "audio/x-mid";
            }
            if (ext == ".midi")
            {
                mime_type = "audio/midi";
            }
            if (ext == ".midi")
            {
                mime_type = "application/x-midi";
            }
            if (ext == ".mid")
            {
                mime_type = "x-music/x-midi";
            }
            if (ext == ".mid")
            {
                mime_type = "music/crescendo";
            }
            if (ext == ".mid")
            {
                mime_type = "audio/x-midi";
            }
            if (ext == ".mid")
            {
                mime_type = "audio/x-mid";
            }
            if (ext == ".mid")
            {
                mime_type = "audio/midi";
            }
            if (ext == ".mid")
            {
                mime_type = "application/x-midi";
            }
            if (ext == ".mhtml")
            {
                mime_type = "message/rfc822";
            }
            if (ext == ".mht")
            {
                mime_type = "message/rfc822";
            }
            if (ext == ".me")
            {
                mime_type = "application/x-troff-me";
            }
            if (ext == ".mcp")
            {
                mime_type = "application/netmc";
            }
            // ".mcf" ends at "image/vasa", and ".mcd" below ends at "application/mcad".
            if (ext == ".mcf")
            {
                mime_type = "text/mcf";
            }
            if (ext == ".mcf")
            {
                mime_type = "image/vasa";
            }
            if (ext == ".mcd")
            {
                mime_type = "application/x-mathcad";
            }
            if (ext == ".mcd")
            {
                mime_type = "application/mcad";
            }
            // The literal contains a dollar sign, which == treats as an ordinary character, so
            // "pkg.MC$" lowers to ".mc$" and matches this test.
            if (ext == ".mc$")
            {
                mime_type = "application/x-magic-cap-package-1.0";
            }
            if (ext == ".mbd")
            {
                mime_type = "application/mbedlet";
            }
            if (ext == ".mar")
            {
                mime_type = "text/plain";
            }
            if (ext == ".map")
            {
                mime_type = "application/x-navimap";
            }
            if (ext == ".man")
            {
                mime_type = "application/x-troff-man";
            }
            if (ext == ".m3u")
            {
                mime_type = "audio/x-mpequrl";
            }
            if (ext == ".m2v")
            {
                mime_type = "video/mpeg";
            }
            if (ext == ".m2a")
            {
                mime_type = "audio/mpeg";
            }
            if (ext == ".m1v")
            {
                mime_type = "video/mpeg";
            }
            // ".m" ends at "text/plain".
            if (ext == ".m")
            {
                mime_type = "text/x-m";
            }
            if (ext == ".m")
            {
                mime_type = "text/plain";
            }
            // ".lzx" runs three tests and returns "application/lzx". ".lzh" ends at
            // "application/octet-stream", and ".lha" further down ends at "application/lha".
            if (ext == ".lzx")
            {
                mime_type = "application/x-lzx";
            }
            if (ext == ".lzx")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".lzx")
            {
                mime_type = "application/lzx";
            }
            if (ext == ".lzh")
            {
                mime_type = "application/x-lzh";
            }
            if (ext == ".lzh")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".ltx")
            {
                mime_type = "application/x-latex";
            }
            if (ext == ".lsx")
            {
                mime_type = "text/x-la-asf";
            }
            if (ext == ".lst")
            {
                mime_type = "text/plain";
            }
            // ".lsp" ends at "application/x-lisp".
            if (ext == ".lsp")
            {
                mime_type = "text/x-script.lisp";
            }
            if (ext == ".lsp")
            {
                mime_type = "application/x-lisp";
            }
            if (ext == ".log")
            {
                mime_type = "text/plain";
            }
            // ".lma" and ".la" each set "audio/x-nspaudio" and then "audio/nspaudio".
            if (ext == ".lma")
            {
                mime_type = "audio/x-nspaudio";
            }
            if (ext == ".lma")
            {
                mime_type = "audio/nspaudio";
            }
            if (ext == ".list")
            {
                mime_type = "text/plain";
            }
            if (ext == ".lhx")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".lha")
            {
                mime_type = "application/x-lha";
            }
            if (ext == ".lha")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".lha")
            {
                mime_type = "application/lha";
            }
            if (ext == ".latex")
            {
                mime_type = "application/x-latex";
            }
            if (ext == ".lam")
            {
                mime_type = "audio/x-liveaudio";
            }
            if (ext == ".la")
            {
                mime_type = "audio/x-nspaudio";
            }
            if (ext == ".la")
            {
                mime_type = "audio/nspaudio";
            }
            // ".ksh" ends at "application/x-ksh".
            if (ext == ".ksh")
            {
                mime_type = "text/x-script.ksh";
            }
            if (ext == ".ksh")
            {
                mime_type = "application/x-ksh";
            }
            // ".kar" ends at "audio/midi".
            if (ext == ".kar")
            {
                mime_type = "music/x-karaoke";
            }
            if (ext == ".kar")
            {
                mime_type = "audio/midi";
            }
            if (ext == ".jut")
            {
                mime_type = "image/jutvision";
            }
            // ".js" runs five tests and returns "application/ecmascript". The other script types
            // set first are overwritten on every call.
            if (ext == ".js")
            {
                mime_type = "text/javascript";
            }
            if (ext == ".js")
            {
                mime_type = "text/ecmascript";
            }
            if (ext == ".js")
            {
                mime_type = "application/x-javascript";
            }
            if (ext == ".js")
            {
                mime_type = "application/javascript";
            }
            if (ext == ".js")
            {
                mime_type = "application/ecmascript";
            }
            if (ext == ".jps")
            {
                mime_type = "image/x-jps";
            }
            // ".jpg", ".jpeg", ".jpe" and ".jfif" each set "image/pjpeg" and then "image/jpeg", so
            // all four return "image/jpeg". For example, "IMG_01.JPG" lowers to ".jpg" and gets
            // "image/jpeg".
            if (ext == ".jpg")
            {
                mime_type = "image/pjpeg";
            }
            if (ext == ".jpg")
            {
                mime_type = "image/jpeg";
            }
            if (ext == ".jpeg")
            {
                mime_type = "image/pjpeg";
            }
            if (ext == ".jpeg")
            {
                mime_type = "image/jpeg";
            }
            if (ext == ".jpe")
            {
                mime_type = "image/pjpeg";
            }
            if (ext == ".jpe")
            {
                mime_type = "image/jpeg";
            }
            // GetExtension takes the text after the last dot, so ".jfif-tbnl" is one extension and
            // matches only this literal.
            if (ext == ".jfif-tbnl")
            {
                mime_type = "image/jpeg";
            }
            if (ext == ".jfif")
            {
                mime_type = "image/pjpeg";
            }
            if (ext == ".jfif")
            {
                mime_type = "image/jpeg";
            }
            if (ext == ".jcm")
            {
                mime_type = "application/x-java-commerce";
            }
            // ".java" and ".jav" each end at "text/plain" after "text/x-java-source".
            if (ext == ".java")
            {
                mime_type = "text/x-java-source";
            }
            if (ext == ".java")
            {
                mime_type = "text/plain";
            }
            if (ext == ".jav")
            {
                mime_type = "text/x-java-source";
            }
            if (ext == ".jav")
            {
                mime_type = "text/plain";
            }
            if (ext == ".jam")
            {
                mime_type = "audio/x-jam";
            }
            if (ext == ".ivy")
            {
                mime_type = "application/x-livescreen";
            }
            if (ext == ".ivr")
            {
                mime_type = "i-world/i-vrml";
            }
            if (ext == ".iv")
            {
                mime_type = "application/x-inventor";
            }
            if (ext == ".it")
            {
                mime_type = "audio/it";
            }
            if (ext == ".isu")
            {
                mime_type = "video/x-isvideo";
            }
            if (ext == ".ip")
            {
                mime_type = "application/x-ip2";
            }
            if (ext == ".ins")
            {
                mime_type = "application/x-internett-signup";
            }
            if (ext == ".inf")
            {
                mime_type = "application/inf";
            }
            if (ext == ".imap")
            {
                mime_type = "application/x-httpd-imap";
            }
            if (ext == ".ima")
            {
                mime_type = "application/x-ima";
            }
            // ".igs" and ".iges" each end at "application/iges".
            if (ext == ".igs")
            {
                mime_type = "model/iges";
            }
            if (ext == ".igs")
            {
                mime_type = "application/iges";
            }
            if (ext == ".iges")
            {
                mime_type = "model/iges";
            }
            if (ext == ".iges")
            {
                mime_type = "application/iges";
            }
            if (ext == ".iefs")
            {
                mime_type = "image/ief";
            }
            if (ext == ".ief")
            {
                mime_type = "image/ief";
            }
            if (ext == ".idc")
            {
                mime_type = "text/plain";
            }
            if (ext == ".ico")
            {
                mime_type = "image/x-icon";
            }
            if (ext == ".ice")
            {
                mime_type = "x-conference/x-cooltalk";
            }
            if (ext == ".htx")
            {
                mime_type = "text/html";
            }
            if (ext == ".htt")
            {
                mime_type = "text/webviewhtml";
            }
            if (ext == ".htmls")
            {
                mime_type = "text/html";
            }
            if (ext == ".html")
            {
                mime_type = "text/html";
            }
            if (ext == ".htm")
            {
                mime_type = "text/html";
            }
            if (ext == ".htc")
            {
                mime_type = "text/x-component";
            }
            if (ext == ".hta")
            {
                mime_type = "application/hta";
            }
            // ".hqx" runs six tests and returns the last, "application/binhex".
            if (ext == ".hqx")
            {
                mime_type = "application/x-mac-binhex40";
            }
            if (ext == ".hqx")
            {
                mime_type = "application/x-binhex40";
            }
            if (ext == ".hqx")
            {
                mime_type = "application/mac-binhex40";
            }
            if (ext == ".hqx")
            {
                mime_type = "application/mac-binhex";
            }
            if (ext == ".hqx")
            {
                mime_type = "application/binhex4";
            }
            if (ext == ".hqx")
            {
                mime_type = "application/binhex";
            }
            if (ext == ".hpgl")
            {
                mime_type = "application/vnd.hp-hpgl";
            }
            if (ext == ".hpg")
            {
                mime_type = "application/vnd.hp-hpgl";
            }
            // ".hlp" runs three tests and ends at "application/hlp".
            if (ext == ".hlp")
            {
                mime_type = "application/x-winhelp";
            }
            if (ext == ".hlp")
            {
                mime_type = "application/x-helpfile";
            }
            if (ext == ".hlp")
            {
                mime_type = "application/hlp";
            }
            if (ext == ".hlb")
            {
                mime_type = "text/x-script";
            }
            // ".hh", and ".h" further down, each end at "text/plain" after "text/x-h".
            if (ext == ".hh")
            {
                mime_type = "text/x-h";
            }
            if (ext == ".hh")
            {
                mime_type = "text/plain";
            }
            if (ext == ".hgl")
            {
                mime_type = "application/vnd.hp-hpgl";
            }
            if (ext == ".help")
            {
                mime_type = "application/x-helpfile";
            }
            if (ext == ".hdf")
            {
                mime_type = "application/x-hdf";
            }
            if (ext == ".h")
            {
                mime_type = "text/x-h";
            }
            if (ext == ".h")
            {
                mime_type = "text/plain";
            }
            // ".gzip" ends at "application/x-gzip". ".gz" below ends at
            // "application/x-compressed", which is what "backup.tar.gz" returns.
            if (ext == ".gzip")
            {
                mime_type = "multipart/x-gzip";
            }
            if (ext == ".gzip")
            {
                mime_type = "application/x-gzip";
            }
            if (ext == ".gz")
            {
                mime_type = "application/x-gzip";
            }
            if (ext == ".gz")
            {
                mime_type = "application/x-compressed";
            }
            if (ext == ".gtar")
            {
                mime_type = "application/x-gtar";
            }
            if (ext == ".gss")
            {
                mime_type = "application/x-gss";
            }
            if (ext == ".gsp")
            {
                mime_type = "application/x-gsp";
            }
            if (ext == ".gsm")
            {
                mime_type = "audio/x-gsm";
            }
            if (ext == ".gsd")
            {
                mime_type = "audio/x-gsm";
            }
            // ".gl" ends at "video/gl".
            if (ext == ".gl")
            {
                mime_type = "video/x-gl";
            }
            if (ext == ".gl")
            {
                mime_type = "video/gl";
            }
            if (ext == ".gif")
            {
                mime_type = "image/gif";
            }
            if (ext == ".g3")
            {
                mime_type = "image/g3fax";
            }
            if (ext == ".g")
            {
                mime_type = "text/plain";
            }
            if (ext == ".funk")
            {
                mime_type = "audio/make";
            }
            if (ext == ".frl")
            {
                mime_type = "application/freeloader";
            }
            // ".fpx" ends at "image/vnd.fpx".
            if (ext == ".fpx")
            {
                mime_type = "image/vnd.net-fpx";
            }
            if (ext == ".fpx")
            {
                mime_type = "image/vnd.fpx";
            }
            // ".for", ".f90" and ".f" end at "text/plain". ".f77" has a single test and keeps
            // "text/x-fortran".
            if (ext == ".for")
            {
                mime_type = "text/x-fortran";
            }
            if (ext == ".for")
            {
                mime_type = "text/plain";
            }
            if (ext == ".fmf")
            {
                mime_type = "video/x-atomic3d-feature";
            }
            if (ext == ".flx")
            {
                mime_type = "text/vnd.fmi.flexstor";
            }
            if (ext == ".flo")
            {
                mime_type = "image/florian";
            }
            // ".fli" ends at "video/fli", and ".fif" below ends at "application/fractals".
            if (ext == ".fli")
            {
                mime_type = "video/x-fli";
            }
            if (ext == ".fli")
            {
                mime_type = "video/fli";
            }
            if (ext == ".fif")
            {
                mime_type = "image/fif";
            }
            if (ext == ".fif")
            {
                mime_type = "application/fractals";
            }
            if (ext == ".fdf")
            {
                mime_type = "application/vnd.fdf";
            }
            if (ext == ".f90")
            {
                mime_type = "text/x-fortran";
            }
            if (ext == ".f90")
            {
                mime_type = "text/plain";
            }
            if (ext == ".f77")
            {
                mime_type = "text/x-fortran";
            }
            if (ext == ".f")
            {
                mime_type = "text/x-fortran";
            }
            if (ext == ".f")
            {
                mime_type = "text/plain";
            }
            if (ext == ".exe")
            {
                mime_type = "application/octet-stream";
            }
            // ".evy" ends at "application/envoy". ".env" has one test and keeps
            // "application/x-envoy".
            if (ext == ".evy")
            {
                mime_type = "application/x-envoy";
            }
            if (ext == ".evy")
            {
                mime_type = "application/envoy";
            }
            if (ext == ".etx")
            {
                mime_type = "text/x-setext";
            }
            if (ext == ".es")
            {
                mime_type = "application/x-esrehber";
            }
            if (ext == ".eps")
            {
                mime_type = "application/postscript";
            }
            if (ext == ".env")
            {
                mime_type = "application/x-envoy";
            }
            if (ext == ".elc")
            {
                mime_type = "application/x-elc";
            }
            if (ext == ".elc")
            {
                mime_type = "application/x-bytecode.elisp (compiled elisp)";
            }
            if (ext == ".el")
            {
                mime_type = "text/x-script.elisp";
            }
            if (ext == ".dxr")
            {
                mime_type = "application/x-director";
            }
            // ".dxf" ends at "application/dxf", and ".dwg" below ends at "application/acad", after
            // both set the same two image values first.
            if (ext == ".dxf")
            {
                mime_type = "image/x-dwg";
            }
            if (ext == ".dxf")
            {
                mime_type = "image/vnd.dwg";
            }
            if (ext == ".dxf")
            {
                mime_type = "application/dxf";
            }
            if (ext == ".dwg")
            {
                mime_type = "image/x-dwg";
            }
            if (ext == ".dwg")
            {
                mime_type = "image/vnd.dwg";
            }
            if (ext == ".dwg")
            {
                mime_type = "application/acad";
            }
            if (ext == ".dwf")
            {
                mime_type = "model/vnd.dwf";
            }
            if (ext == ".dwf")
            {
                mime_type = "drawing/x-dwf (old)";
            }
            if (ext == ".dvi")
            {
                mime_type = "application/x-dvi";
            }
            if (ext == ".dv")
            {
                mime_type = "video/x-dv";
            }
            if (ext == ".dump")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".drw")
            {
                mime_type = "application/drafting";
            }
            if (ext == ".dp")
            {
                mime_type = "application/commonground";
            }
            if (ext == ".dot")
            {
                mime_type = "application/msword";
            }
            if (ext == ".doc")
            {
                mime_type = "application/msword";
            }
            // ".dl" ends at "video/dl".
            if (ext == ".dl")
            {
                mime_type = "video/x-dl";
            }
            if (ext == ".dl")
            {
                mime_type = "video/dl";
            }
            if (ext == ".dir")
            {
                mime_type = "application/x-director";
            }
            if (ext == ".dif")
            {
                mime_type = "video/x-dv";
            }
            if (ext == ".der")
            {
                mime_type = "application/x-x509-ca-cert";
            }
            if (ext == ".def")
            {
                mime_type = "text/plain";
            }
            if (ext == ".deepv")
            {
                mime_type = "application/x-deepv";
            }
            if (ext == ".dcr")
            {
                mime_type = "application/x-director";
            }
            if (ext == ".cxx")
            {
                mime_type = "text/plain";
            }
            // ".css" sets "application/x-pointplus" first and then "text/css", which is returned.
            if (ext == ".css")
            {
                mime_type = "application/x-pointplus";
            }
            if (ext == ".css")
            {
                mime_type = "text/css";
            }
            // ".csh" ends at "application/x-csh".
            if (ext == ".csh")
            {
                mime_type = "text/x-script.csh";
            }
            if (ext == ".csh")
            {
                mime_type = "application/x-csh";
            }
            // ".crt" runs three tests and returns "application/pkix-cert", the same final value as
            // ".cer". ".der" keeps "application/x-x509-ca-cert".
            if (ext == ".crt")
            {
                mime_type = "application/x-x509-user-cert";
            }
            if (ext == ".crt")
            {
                mime_type = "application/x-x509-ca-cert";
            }
            if (ext == ".crt")
            {
                mime_type = "application/pkix-cert";
            }
            // ".crl" ends at "application/pkcs-crl".
            if (ext == ".crl")
            {
                mime_type = "application/pkix-crl";
            }
            if (ext == ".crl")
            {
                mime_type = "application/pkcs-crl";
            }
            // ".cpt" runs three tests and returns "application/mac-compactpro".
            if (ext == ".cpt")
            {
                mime_type = "application/x-cpt";
            }
            if (ext == ".cpt")
            {
                mime_type = "application/x-compactpro";
            }
            if (ext == ".cpt")
            {
                mime_type = "application/mac-compactpro";
            }
            if (ext == ".cpp")
            {
                mime_type = "text/x-c";
            }
            if (ext == ".cpio")
            {
                mime_type = "application/x-cpio";
            }
            if (ext == ".conf")
            {
                mime_type = "text/plain";
            }
            // ".com" ends at "application/octet-stream" after "text/plain".
            if (ext == ".com")
            {
                mime_type = "text/plain";
            }
            if (ext == ".com")
            {
                mime_type = "application/octet-stream";
            }
            // ".class" runs three tests and returns "application/java".
            if (ext == ".class")
            {
                mime_type = "application/x-java-class";
            }
            if (ext == ".class")
            {
                mime_type = "application/java-byte-code";
            }
            if (ext == ".class")
            {
                mime_type = "application/java";
            }
            if (ext == ".chat")
            {
                mime_type = "application/x-chat";
            }
            if (ext == ".cha")
            {
                mime_type = "application/x-chat";
            }
            if (ext == ".cer")
            {
                mime_type = "application/x-x509-ca-cert";
            }
            if (ext == ".cer")
            {
                mime_type = "application/pkix-cert";
            }
            // ".cdf" ends at "application/cdf". ".nc" has one test and stays
            // "application/x-netcdf".
            if (ext == ".cdf")
            {
                mime_type = "application/x-netcdf";
            }
            if (ext == ".cdf")
            {
                mime_type = "application/x-cdf";
            }
            if (ext == ".cdf")
            {
                mime_type = "application/cdf";
            }
            if (ext == ".cco")
            {
                mime_type = "application/x-cocoa";
            }
            if (ext == ".ccad")
            {
                mime_type = "application/clariscad";
            }
            // ".cc", and ".c" below, each end at "text/plain". ".cpp" has a single test and keeps
            // "text/x-c".
            if (ext == ".cc")
            {
                mime_type = "text/x-c";
            }
            if (ext == ".cc")
            {
                mime_type = "text/plain";
            }
            if (ext == ".cat")
            {
                mime_type = "application/vnd.ms-pki.seccat";
            }
            // Plus signs are ordinary characters for ==, so only an extension of exactly ".c++"
            // matches, and it gets "text/plain".
            if (ext == ".c++")
            {
                mime_type = "text/plain";
            }
            if (ext == ".c")
            {
                mime_type = "text/x-c";
            }
            if (ext == ".c")
            {
                mime_type = "text/plain";
            }
            if (ext == ".bz2")
            {
                mime_type = "application/x-bzip2";
            }
            if (ext == ".bz")
            {
                mime_type = "application/x-bzip";
            }
            if (ext == ".bsh")
            {
                mime_type = "application/x-bsh";
            }
            if (ext == ".boz")
            {
                mime_type = "application/x-bzip2";
            }
            if (ext == ".book")
            {
                mime_type = "application/book";
            }
            if (ext == ".boo")
            {
                mime_type = "application/book";
            }
            // ".bmp" ends at "image/bmp", the value ".bm" also returns.
            if (ext == ".bmp")
            {
                mime_type = "image/x-windows-bmp";
            }
            if (ext == ".bmp")
            {
                mime_type = "image/bmp";
            }
            if (ext == ".bm")
            {
                mime_type = "image/bmp";
            }
            // ".bin" runs five tests and returns "application/macbinary".
            if (ext == ".bin")
            {
                mime_type = "application/x-macbinary";
            }
            if (ext == ".bin")
            {
                mime_type = "application/x-binary";
            }
            if (ext == ".bin")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".bin")
            {
                mime_type = "application/mac-binary";
            }
            if (ext == ".bin")
            {
                mime_type = "application/macbinary";
            }
            if (ext == ".bcpio")
            {
                mime_type = "application/x-bcpio";
            }
            if (ext == ".avs")
            {
                mime_type = "video/avs-video";
            }
            // ".avi" runs four tests and returns "video/x-msvideo".
            if (ext == ".avi")
            {
                mime_type = "application/x-troff-msvideo";
            }
            if (ext == ".avi")
            {
                mime_type = "video/msvideo";
            }
            if (ext == ".avi")
            {
                mime_type = "video/avi";
            }
            if (ext == ".avi")
            {
                mime_type = "video/x-msvideo";
            }
            // ".au" ends at "audio/basic".
            if (ext == ".au")
            {
                mime_type = "audio/x-au";
            }
            if (ext == ".au")
            {
                mime_type = "audio/basic";
            }
            // ".asx" runs three tests and returns "application/x-mplayer2". ".asf" has one test
            // and keeps "video/x-ms-asf".
            if (ext == ".asx")
            {
                mime_type = "video/x-ms-asf-plugin";
            }
            if (ext == ".asx")
            {
                mime_type = "video/x-ms-asf";
            }
            if (ext == ".asx")
            {
                mime_type = "application/x-mplayer2";
            }
            if (ext == ".asp")
            {
                mime_type = "text/asp";
            }
            if (ext == ".asm")
            {
                mime_type = "text/x-asm";
            }
            if (ext == ".asf")
            {
                mime_type = "video/x-ms-asf";
            }
            if (ext == ".art")
            {
                mime_type = "image/x-jg";
            }
            // ".arj" ends at "application/arj". ".arc" has one test and stays
            // "application/octet-stream".
            if (ext == ".arj")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".arj")
            {
                mime_type = "application/arj";
            }
            if (ext == ".arc")
            {
                mime_type = "application/octet-stream";
            }
            if (ext == ".aps")
            {
                mime_type = "application/mime";
            }
            if (ext == ".aos")
            {
                mime_type = "application/x-nokia-9000-communicator-add-on-software";
            }
            if (ext == ".ani")
            {
                mime_type = "application/x-navi-animation";
            }
            if (ext == ".aip")
            {
                mime_type = "text/x-audiosoft-intra";
            }
            if (ext == ".aim")
            {
                mime_type = "application/x-aim";
            }
            // ".aiff", ".aifc" and ".aif" each set "audio/x-aiff" and then "audio/aiff", so all
            // three return "audio/aiff".
            if (ext == ".aiff")
            {
                mime_type = "audio/x-aiff";
            }
            if (ext == ".aiff")
            {
                mime_type = "audio/aiff";
            }
            if (ext == ".aifc")
            {
                mime_type = "audio/x-aiff";
            }
            if (ext == ".aifc")
            {
                mime_type = "audio/aiff";
            }
            if (ext == ".aif")
            {
                mime_type = "audio/x-aiff";
            }
            if (ext == ".aif")
            {
                mime_type = "audio/aiff";
            }
            if (ext == ".ai")
            {
                mime_type = "application/postscript";
            }
            if (ext == ".afl")
            {
                mime_type = "video/animaflex";
            }
            if (ext == ".acgi")
            {
                mime_type = "text/html";
            }
            if (ext == ".abc")
            {
                mime_type = "text/vnd.abc";
            }
            if (ext == ".aas")
            {
                mime_type = "application/x-authorware-seg";
            }
            if (ext == ".aam")
            {
                mime_type = "application/x-authorware-map";
            }
            if (ext == ".aab")
            {
                mime_type = "application/x-authorware-bin";
            }
            // ".a" matches only the one-letter extension. Names ending in ".aab" or ".ai" never
            // reach this body.
            if (ext == ".a")
            {
                mime_type = "application/octet-stream";
            }
            // ".3dmf" and ".3dm" both give "x-world/x-3dmf". Literals may start with a digit,
            // since only string equality is checked.
            if (ext == ".3dmf")
            {
                mime_type = "x-world/x-3dmf";
            }
            if (ext == ".3dm")
            {
                mime_type = "x-world/x-3dmf";
            }
            // Returns whatever the last matching test left, or "application/unknown" if none
            // matched. Nothing is cached, so each call re-reads Path and repeats every test.
            return mime_type;

            #endregion
        }

        /// <summary>
        /// Builds a fresh request in a fixed order. First, for vault paths only, it encrypts the
        /// payload if needed, so that length, hash and key fields all describe the encrypted bytes.
        /// Next it refreshes HeaderPrefix for vault paths. Then it copies the path, the
        /// extension-based type, the hash and the Base64 key material, and finally maps Operation
        /// to its string. Changing this order, for example reading Data.Length before encrypting,
        /// would send values that do not match the uploaded bytes.
        /// </summary>
        public IOperationRequestParams GetOperationRequestParam()
        {
            // A new parameter object is created on every call. Properties changed on the node by
            // an earlier call still carry over, because they live on the node.
            var opRequestParam = new OperationRequestParams();

            // Null and empty Data both give content_length 0 and skip encryption. DEK, IV and the
            // hashes then keep whatever the caller set, which is null by default.
            if (Data == null || Data.Length == 0)
            {
                opRequestParam.content_length = 0;
            }
            else
            {
                // Encryption runs only for paths that begin with the case-sensitive prefix
                // "SecureVault/" and only while DEK is null. Because the block sets DEK, a second
                // call on the same node sends the already encrypted Data again instead of
                // encrypting it twice. A caller that sets DEK beforehand also skips the block, and
                // Data is then sent exactly as stored.
                if (Path.StartsWith("SecureVault/") && DEK == null)
                {
                    // A random 32-byte key made for this payload alone. It exists only in this
                    // local, so the node never holds it in raw form.
                    var AES256Key = crypto.GenerateRandomKey(32);
                    // The random key is passed through crypto.Encrypt with EZPersonal from the
                    // BLManager singleton, and only that output is kept as DEK. The request later
                    // carries it Base64-encoded through GetDEKEncoded.
                    DEK = crypto.Encrypt(AES256Key, BLManager.Instance.EZPersonal, null);
                    // Data is replaced by the output of Encrypt under the random key. From here on
                    // content_length, both hashes and any later reader of Data see the encrypted
                    // bytes.
                    Data = crypto.Encrypt(Data, AES256Key, null);
                    // Copies the first 16 bytes of the encrypted output into IV; for a 100-byte
                    // result that is bytes 0 through 15. List<byte>.GetRange throws
                    // ArgumentException if the output is shorter than 16 bytes.
                    IV = new System.Collections.Generic.List<byte>(Data).GetRange(0, 16).ToArray();
                    // Both hash strings are computed after Data was replaced, so they describe the
                    // bytes actually sent. The two calls differ only in their second argument,
                    // "Hex" here and "Base64" on the next line.
                    MD5HashHex = crypto.MD5Bytes(Data, "Hex");
                    MD5HashBase64 = crypto.MD5Bytes(Data, "Base64");
                }
                // Read after any encryption, so for a vault upload this is the encrypted length,
                // not the original file size.
                opRequestParam.content_length = Data.Length;
            }

            // This second prefix test has no Data condition, so DELETE and COPY requests for vault
            // paths also trigger the service parameter lookup every time a request is built.
            if (Path.StartsWith("SecureVault/"))
            {
                // Goes through the BLManager singleton on each call; the result is not stored
                // anywhere except the prefix string below.
                var serviceParameterResult = BLManager.Instance.GetServiceParameter();
                // The three checks cover an unsuccessful call, a missing payload and missing
                // storage settings. If any fails, HeaderPrefix keeps its earlier value and request
                // building carries on without error.
                if (serviceParameterResult.Result == true && serviceParameterResult.Data != null && serviceParameterResult.Data.storage != null)
                {
                    HeaderPrefix = serviceParameterResult.Data.storage.metadata_prefix;
                }
            }

            // Path is sent as stored. Encryption does not change it, so a vault request still
            // carries the "SecureVault/" prefix in pathname.
            opRequestParam.pathname = Path;
            // The content type comes from Path's extension, not from Data. An encrypted
            // "SecureVault/report.pdf" is therefore still described as "application/pdf".
            opRequestParam.content_type = GetMimeType();
            // The hex hash is the one placed in the request. It is the value recomputed above for
            // vault uploads, or the caller's value otherwise.
            opRequestParam.content_md5 = MD5HashHex;
            opRequestParam.paired_pathname = PairedPathName;
            // Both encoders return null for a null array. Requests for non-vault paths or empty
            // payloads therefore carry null key and IV fields unless the caller set DEK or IV.
            opRequestParam.encryption_dek = GetDEKEncoded();
            opRequestParam.encryption_iv = GetIVEncoded();

            // Only NEWFILE, DELETE and COPY assign operation. Any other OperationType value leaves
            // the field as the new OperationRequestParams had it, and no exception is raised.
            switch (Operation)
            {
                case OperationType.NEWFILE:
                    opRequestParam.operation = "PUT";
                    break;
                case OperationType.DELETE:
                    opRequestParam.operation = "DELETE";
                    break;
                case OperationType.COPY:
                    opRequestParam.operation = "COPY";
                    break;
            }
            return opRequestParam;
        }

        /// <summary>
        /// Base64 of the DEK bytes as stored, or null when there is no DEK. For example, the bytes
        /// 01 02 03 encode to "AQID". Output length is 4 × ceil(n / 3) characters, so a 48-byte DEK
        /// gives 64 characters.
        /// </summary>
        public string GetDEKEncoded()
        {
            if (DEK != null)
            {
                return System.Convert.ToBase64String(this.DEK);
            }
            return null;
        }
        /// <summary>
        /// Same encoding as GetDEKEncoded, applied to IV. A 16-byte IV gives 24 characters ending
        /// in "==", because 16 leaves a remainder of 1 when divided by 3.
        /// </summary>
        public string GetIVEncoded()
        {
            if (IV != null)
            {
                return System.Convert.ToBase64String(this.IV);
            }
            return null;
        }
        #endregion
    }
}
