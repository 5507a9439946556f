/*
 * Groups service limits into three nested objects: protocol request and file-size limits, a
 * storage metadata prefix, and the public-sharing message-length limit.
 */
namespace SecureDrive.Model.ServiceParameters
{
    public class Protocol
    {
        public int max_requests_per_transaction { get; set; }

        /// <summary>
        /// A long, so sizes beyond the int range fit.
        /// </summary>
        public long max_file_size { get; set; }
    }

    public class PublicSharing
    {
        public int max_personal_message_length { get; set; }
    }

    public class ServiceParameterResult
    {
        public Protocol protocol { get; set; }
        public Storage storage { get; set; }
        public PublicSharing public_sharing { get; set; }
    }

    public class Storage
    {
        public string metadata_prefix { get; set; }
    }
}
