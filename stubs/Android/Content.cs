// Stand-in for Android: Android.Content (.PM, .Res), Android.Database, Android.Net, Android.Webkit and
// Android.Support.V4.Content of Mono.Android, with the host's behaviour behind them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, ClearWhenTaskReset = 524288, NewTask = 268435456 }

    [Flags]
    public enum Bind { AutoCreate = 1 }

    public interface IParcelable : IJavaObject { }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) { Which = which; }
        internal int Which { get; }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        internal ComponentName(string package, string className) { Package = package; ClassName = className; }
        internal string Package { get; }
        internal string ClassName { get; }
        /// <summary>
        /// Android's ComponentName prints as ComponentInfo{package/class}; this stub prints only
        /// package/class.
        /// </summary>
        public override string ToString() => Package + "/" + ClassName;
    }

    public class ClipData : Java.Lang.Object
    {
        internal string Text { get; private set; }
        public static ClipData NewPlainText(string label, string text) => new ClipData { Text = text };
    }

    public class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager() { }
        ClipData clip;
        // What is copied shows on the device as an event line.
        public ClipData PrimaryClip { get => clip; set { clip = value; AndroidHost.Event("Clipboard: " + value?.Text); } }
    }

    public abstract class ContentProvider : Java.Lang.Object { }

    // Resolves the content:// uris of FileProvider to the file they stand for (column "_data").
    public abstract class ContentResolver : Java.Lang.Object
    {
        public const string SchemeContent = "content";

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            AndroidHost.ContentUris.TryGetValue(uri.ToString(), out var path);
            return new HostCursor(path);
        }
    }

    sealed class HostContentResolver : ContentResolver { }

    sealed class HostCursor : Java.Lang.Object, Android.Database.ICursor
    {
        readonly string path;
        internal HostCursor(string path) { this.path = path; }
        public int Count => path == null ? 0 : 1;
        public bool MoveToFirst() => path != null;
        /// <summary>
        /// Here the "_data" column gives the file path of a FileProvider uri, whereas Android's
        /// FileProvider query offers only display name and size columns.
        /// </summary>
        public int GetColumnIndex(string columnName) => columnName == Android.Provider.MediaStore.MediaColumns.Data ? 0 : -1;
        public string GetString(int columnIndex) => columnIndex == 0 ? path : null;
        public void Close() { }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual string PackageName => AndroidHost.PackageName;
        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo { DataDir = AndroidHost.PrivateDir };
        public virtual Java.IO.File FilesDir => new Java.IO.File(AndroidHost.Dir(Path.Combine(AndroidHost.PrivateDir, "files")));
        public virtual ContentResolver ContentResolver { get; } = new HostContentResolver();
        public virtual PackageManager PackageManager { get; } = new HostPackageManager();
        public virtual Resources Resources { get; } = new Resources();

        /// <summary>
        /// Every permission counts as granted in this stub, unlike Android, which answers Denied
        /// for a permission the app does not hold.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ClipboardService: return AndroidHost.Clipboard;
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case LayoutInflaterService: return LayoutInflater.From(this);
                // Only these four service names give a service here; any other name gives null,
                // including services Android does provide.
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => AndroidHost.Start(this, intent, -1);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => AndroidHost.Bind(this, service, conn);
    }

    public class ContextWrapper : Context
    {
        internal ContextWrapper() { }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ActionGetContent = "android.intent.action.GET_CONTENT";
        internal const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
        internal Type Component { get; }
        internal Android.Net.Uri Data { get; private set; }
        ActivityFlags flags;

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public string Type { get; private set; }

        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { this.flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { this.flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras[name] = value; return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => GetExtra(name) as string;
        public Java.Lang.Object GetParcelableExtra(string name) => GetExtra(name) as Java.Lang.Object;
        public IList GetParcelableArrayListExtra(string name) => GetExtra(name) as IList;
        internal object GetExtra(string name) => Extras.TryGetValue(name, out var v) ? v : null;

        // Another app answers every intent the app itself does not (the host shows it).
        public ComponentName ResolveActivity(PackageManager pm) => new ComponentName(AndroidHost.PackageName, Component?.FullName ?? Action);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public string DataDir;
    }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum LaunchMode { SingleTop = 1, SingleInstance = 3 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 65536 }

    public enum Permission { Granted = 0 }

    public enum ScreenOrientation { Portrait = 1 }

    public class ResolveInfo : Java.Lang.Object
    {
        internal ResolveInfo() { }
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public abstract IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags);
    }

    // The phone has an app for every intent (the host's stand-in for other apps).
    sealed class HostPackageManager : PackageManager
    {
        /// <summary>
        /// One match is returned for any intent, where Android returns an empty list when no
        /// installed activity can handle it.
        /// </summary>
        public override IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo> { new ResolveInfo() };
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal Resources() { }
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Stream OpenRawResource(int id) => File.OpenRead(global::Android.Runtime.Res.File("raw", "Raw", id));
    }
}

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }
        /// <summary>
        /// The network always shows as present and connected here, whereas Android gives null with
        /// no active network and IsConnected reflects the real state.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        public bool IsConnected => true;
    }

    public abstract class Uri : Java.Lang.Object, Android.Content.IParcelable
    {
        public abstract string Scheme { get; }
        public abstract string Path { get; }
        public static Uri Parse(string uriString) => new HostUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new HostUri("file://" + file.AbsolutePath);
    }

    sealed class HostUri : Uri
    {
        readonly string text;
        internal HostUri(string text) { this.text = text; }
        public override string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        public override string Path
        {
            get
            {
                int start = text.IndexOf("://");
                if (start < 0) return null;
                int slash = text.IndexOf('/', start + 3);
                return slash < 0 ? "" : System.Uri.UnescapeDataString(text.Substring(slash));
            }
        }

        public override string ToString() => text;
    }
}

namespace Android.Support.V4.Content
{
    // content://<authority>/<path> uris; the host remembers which file each stands for.
    public class FileProvider : Android.Content.ContentProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            // Any file is accepted and its absolute path goes straight into the uri, unlike
            // Android's FileProvider, which maps only the roots configured for the authority and
            // throws for files outside them.
            var uri = Android.Net.Uri.Parse("content://" + authority + "/" + file.AbsolutePath.TrimStart('/'));
            AndroidHost.ContentUris[uri.ToString()] = file.AbsolutePath;
            return uri;
        }
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg",
            ["png"] = "image/png", ["gif"] = "image/gif", ["mp3"] = "audio/mpeg", ["mp4"] = "video/mp4", ["zip"] = "application/zip",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        /// <summary>
        /// Only the extensions in the table above are known, so others give null where Android's
        /// system table may name a type.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => types.TryGetValue(extension.ToLowerInvariant(), out var t) ? t : null;
    }
}
