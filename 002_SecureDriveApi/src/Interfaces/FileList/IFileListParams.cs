/*
 * Path and depth for GetFilesList; FileListParams implements it.
 */
namespace SecureDrive.Api.Interfaces.FileList
{
    public interface IFileListParams
    {
        string path { get; set; }
        int depth { get; set; }
    }
}
