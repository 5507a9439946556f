/*
 * ServiceParameterResponse nests protocol limits (a per-transaction request cap and a maximum file
 * size) and a storage metadata prefix.
 */
namespace SecureDrive.Api.Classes.ServiceParameter
{
    public class Protocol
    {
        public int max_requests_per_transaction { get; set; }
        public long max_file_size { get; set; }
    }

    public class ServiceParameterResponse
    {
        public Protocol protocol { get; set; }
        public Storage storage { get; set; }
    }

    public class Storage
    {
        public string metadata_prefix { get; set; }
    }
}
