/*
 * Holds two mutable static Java file references that any code in the process can read or reassign.
 */
using Android.Provider;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using System.IO;
using Android.Runtime;
using Android.Widget;

namespace SecureDrive.Droid
{
    public static class CameraStatic
    {
        public static Java.IO.File _file;
        public static Java.IO.File _dir;
    }
}
