// Stand-in for Android: Android (Manifest), Android.OS, Android.Util and Android.Provider of Mono.Android.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Runtime;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public interface IBinder : IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder { }

    // Execute runs OnPreExecute at once, RunInBackground on a worker, then OnPostExecute on the main thread.
    public abstract class AsyncTask<TParams, TProgress, TResult> : Java.Lang.Object
    {
        protected abstract TResult RunInBackground(params TParams[] @params);
        protected virtual void OnPreExecute() { }
        protected virtual void OnPostExecute(TResult result) { }

        /// <summary>
        /// Unlike Android, which throws IllegalStateException when a task is executed a second
        /// time, this stub runs the same task again.
        /// </summary>
        public AsyncTask<TParams, TProgress, TResult> Execute(params TParams[] @params)
        {
            OnPreExecute();
            Looper.Main.BackgroundStarted();
            Task.Run(() =>
            {
                TResult result = default;
                Exception error = null;
                try { result = RunInBackground(@params); }
                catch (Exception e) { error = e; }
                Looper.Main.Post(() =>
                {
                    Looper.Main.BackgroundEnded();
                    if (error != null) throw new InvalidOperationException("An error occurred while executing RunInBackground()", error);
                    OnPostExecute(result);
                });
            });
            return this;
        }
    }

    public class Build
    {
        /// <summary>
        /// Fixed strings, where Android reports the device's own manufacturer and model.
        /// </summary>
        public static string Manufacturer => "Generic";
        public static string Model => "Android stand-in";
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public Bundle() { }
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string value) => values[key] = value;
    }

    // External storage is a folder "sdcard" under the host's data directory.
    public class Environment : Java.Lang.Object
    {
        public static string DirectoryDownloads => "Download";
        public static string DirectoryPictures => "Pictures";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AndroidHost.ExternalStorage);
        /// <summary>
        /// Creates the folder on access, whereas Android only returns the path and leaves creating
        /// it to the caller.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(AndroidHost.Dir(System.IO.Path.Combine(AndroidHost.ExternalStorage, type)));
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Dip = 1 }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Defaults to 2 instead of the device's real density.
        /// </summary>
        public float Density { get; set; } = 2f;
    }

    // Log lines go to AndroidHost.LogCat.
    public class Log
    {
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Verbose(string tag, string format, params object[] args) => Write("V", tag, string.Format(format, args));

        static int Write(string level, string tag, string msg)
        {
            AndroidHost.LogCat.WriteLine(level + "/" + tag + ": " + msg);
            return msg.Length;
        }
    }
}

namespace Android.Provider
{
    public sealed class MediaStore : Java.Lang.Object
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public class MediaColumns
        {
            public const string Data = "_data";
        }
    }

    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}
