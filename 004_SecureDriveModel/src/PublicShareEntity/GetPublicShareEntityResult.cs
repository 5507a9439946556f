/*
 * Plain data holder for a shared file's download_url, lmtime, etag, file name, size and
 * shared_enc_dek string, with no behavior.
 */
namespace SecureDrive.Model.PublicShareEntity
{
    public class GetPublicShareEntityResult
    {
        public string download_url { get; set; }
        public long lmtime { get; set; }
        public string etag { get; set; }
        public string file { get; set; }
        public long size { get; set; }
        public string shared_enc_dek { get; set; }
    }
}
