namespace SecureDrive.BL.Interfaces
{
    /// <summary>
    /// The task a runtime permission is asked for; the platform maps it to its permission.
    /// </summary>
    public enum PermissionTaskEnum
    {
        LaunchDetailView,
        CameraImageCapture,
        DeleteItemsView,
        DeleteTableItemView,
        WriteFileExternalStorage,
        ReadFileExternalStorage
    }

    /// <summary>
    /// Runs the action when the permission the task needs is granted, else asks for it first.
    /// </summary>
    public interface ICheckForPermission
    {
        void CheckAndExecute(System.Action action, PermissionTaskEnum task);
    }
}
