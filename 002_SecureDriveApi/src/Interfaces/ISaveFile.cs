/*
 * Declares save calls that take a file name and bytes and return a bool; SaveFile takes them in
 * the reverse order.
 */
namespace SecureDrive.Api.Interfaces
{
    public interface ISaveFile
    {
        bool SaveDownloadedFile(string filename, byte[] filebyte);

        bool SaveDownloadedFile(string filename, byte[] filebyte, bool toPhotoBook);

        bool ApriCon(string filename);

        bool SaveFile(byte[] filebyte, string filename);
    }
}
