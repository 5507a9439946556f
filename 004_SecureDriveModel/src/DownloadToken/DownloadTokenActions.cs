/*
 * Four named outcomes for a download token; OK is 0 and so the default.
 */
namespace SecureDrive.Model.DownloadToken
{
    public enum DownloadTokenActions
    {
        OK,
        MISSINGBASIS,
        FILEDOWNLOADFAILED,
        WRONGPROOF
    }
}
