/*
 * Describes one public share by id, pathname, created_on and expires_on as longs, download count,
 * status string and expired flag; nothing is derived here.
 */
namespace SecureDrive.Model.PublicShareEntity
{
    public class PublicShareFile
    {
        public string id { get; set; }
        public string pathname { get; set; }
        public long expires_on { get; set; }
        public long created_on { get; set; }
        public int download_count { get; set; }
        public string file_status { get; set; }
        public bool expired { get; set; }
    }
}
