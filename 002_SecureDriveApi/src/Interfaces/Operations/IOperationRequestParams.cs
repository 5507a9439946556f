/*
 * Parameters for GetOperationRequest: the operation and its paths, content checksum, type and
 * length, encryption values and a version id.
 */
namespace SecureDrive.Api.Interfaces.Operations
{
    public interface IOperationRequestParams
    {
        /// <summary>
        /// A free string here, not OperetionRequestEnum.
        /// </summary>
        string operation { get; set; }
        string pathname { get; set; }
        string paired_pathname { get; set; }
        string content_md5 { get; set; }
        string content_type { get; set; }
        int content_length { get; set; }
        string encryption_iv { get; set; }
        string encryption_dek { get; set; }
        int version_id { get; set; }
    }
}
