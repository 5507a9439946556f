/*
 * Java object that a session row's view tag carries, holding the connected client that the row
 * shows.
 */
using Android.Views;
using Android.Widget;
using Android.App;
using System;
using Android.Content;
using Java.Lang;
using SecureDrive.Model.ConnectedClients;

namespace SecureDrive.Droid
{
    public class ConnectedListHolder : Java.Lang.Object
    {
        public ConnectedClient Session;
    }
}
