/*
 * Two list result states: OK is 0 and KO is 1.
 */
namespace SecureDrive.Model.FileList
{
    public enum FileListStatusType
    {
        OK,
        KO
    }
}
