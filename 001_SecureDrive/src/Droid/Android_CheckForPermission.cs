/*
 * Runs an action right away when the Android permission mapped from the task is already granted.
 * Otherwise it stores the action in MainActivity.lastAction and requests that permission, using
 * the task's enum value as the request code so the result can be matched to it.
 */
using Android;
using SecureDrive.BL.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(SecureDrive.Droid.Android_CheckForPermission))]

namespace SecureDrive.Droid
{
    public class Android_CheckForPermission : ICheckForPermission
    {
        public void CheckAndExecute(System.Action action, PermissionTaskEnum task)
        {
            // Clearing first keeps an action from an earlier, unanswered request from running
            // later.
            MainActivity.Instance.lastAction = null;
            var permission = GetAndroidPermission(task);
            if (MainActivity.Instance.CheckSelfPermission(permission: permission) != Android.Content.PM.Permission.Granted)
            {
                MainActivity.Instance.lastAction = action;
                MainActivity.Instance.RequestPermissions(new[] { permission }, (int)task);
            }
            else
            {
                action();
            }
        }

        private string GetAndroidPermission(PermissionTaskEnum task)
        {
            // Every listed task maps to WriteExternalStorage; any other value falls through to the
            // throw below.
            switch (task)
            {
                case PermissionTaskEnum.LaunchDetailView:
                    return Manifest.Permission.WriteExternalStorage;

                case PermissionTaskEnum.CameraImageCapture:
                    return Manifest.Permission.WriteExternalStorage;

                case PermissionTaskEnum.DeleteItemsView:
                    return Manifest.Permission.WriteExternalStorage;

                case PermissionTaskEnum.DeleteTableItemView:
                case PermissionTaskEnum.WriteFileExternalStorage:
                case PermissionTaskEnum.ReadFileExternalStorage:
                    return Manifest.Permission.WriteExternalStorage;
            }

            throw new System.NotImplementedException(task.ToString());
        }
    }
}
