/*
 * Reports network availability as true only when Android has an active network that is connected.
 * Any exception, such as one from a missing MainActivity.Instance, yields false instead of
 * propagating.
 */
using Android.Content;
using Android.Net;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(SecureDrive.Droid.ConnectionManager))]
namespace SecureDrive.Droid
{
    public class ConnectionManager : IConnectionManager
	{
        public ConnectionManager() 
		{

		}

        public bool DetectNetwork()
        {
            var isNetworkAvaiable = false;

            try
            {
                var connectivityManager = (ConnectivityManager)MainActivity.Instance.GetSystemService(Android.Content.Context.ConnectivityService);
                // ActiveNetworkInfo is null when no network is active, and the check below treats
                // that as no connection.
                var activeConnection = connectivityManager.ActiveNetworkInfo;
                if ((activeConnection != null) && activeConnection.IsConnected)
                {
                    isNetworkAvaiable = true;
                }
            }
            catch
            {
                isNetworkAvaiable = false;
            }

            return isNetworkAvaiable;
        }
	}
}
