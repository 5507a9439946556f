/*
 * Declares a settable Path string and an int Depth property.
 */
namespace SecureDrive.Model.FileList
{
    public interface IFileListParams
    {
        string Path { get; set; }
        int Depth { get; set; }
    }
}
