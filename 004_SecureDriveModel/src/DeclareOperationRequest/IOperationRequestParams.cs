/*
 * Declares a settable description of one operation: two pathnames, content_md5, type and int
 * length, encryption_iv and encryption_dek strings, and an int version_id.
 */
namespace SecureDrive.Model.DeclareOperationRequest
{
    public interface IOperationRequestParams
    {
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
