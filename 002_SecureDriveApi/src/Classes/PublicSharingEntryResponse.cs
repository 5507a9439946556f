/*
 * Holds a shared entry's download URL, file metadata and shared_enc_dek, which is a string here
 * but bytes in PublicShareInput.
 */
namespace SecureDrive.Api.Classes
{
    public class PublicSharingEntryResponse
    {
        public string download_url { get; set; }
        public long lmtime { get; set; }
        public string etag { get; set; }
        public string file { get; set; }
        public long size { get; set; }
        public string shared_enc_dek { get; set; }
    }
}
