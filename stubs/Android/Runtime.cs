// Stand-in for Android: the phone's runtime (Android.Runtime) and the host that runs the app on this machine.
//
// Host API for a device program (stubs/Device), all on AndroidHost. Use it from one thread: setting App (or
// Launch) makes the calling thread the app's main (UI) thread; posted main-thread work runs inside RunUntilIdle.
//   Setup   DataDirectory (the phone's storage: sdcard/ and data/<package>/files), ResourcesDirectory (default
//           <AppBaseDirectory>/Resources), PackageName (default: Properties/AndroidManifest.xml beside it),
//           FileRequest (asked for a file path when the app starts the camera or a picker; null = cancelled),
//           LogCat (Android log lines), App (the app's assembly).
//   Run     Launch(app) starts its [Activity(MainLauncher = true)]; StartActivity(intent) starts an activity
//           from outside (a share), Resolve(intent) is the app's activity that takes it (null: none); Home() / Open() leave the app and bring it back; RunUntilIdle(timeout) runs
//           posted work until nothing is pending or running (false on timeout; an exception thrown by the app
//           comes out of it, as a crash would).
//   Screen  InBackground (after Home, until Open or a start), CurrentActivity, Activities, ContentView(activity), TopPage(activity) (top modal or root Forms
//           page), Renderer(element) (the native view of an element with an
//           exported renderer), CellView(cell), Children(view), Rows(list), Header(list, position),
//           IdName(view), ClassName(view), Text(view), ImageName(view), Clickable(view), ActionBarUp(activity), ActionBarHidden(activity), OptionsMenu(),
//           ActionMode, PopupMenu, Items(menu), Title(item), Dialogs, DialogTitle/DialogMessage/DialogButtons/
//           DialogItems/DialogView(dialog), Notifications, ForeignIntent(activity) (the intent an
//           other app's screen shows), Describe(intent | notification), TakeEvents() (toasts, other apps opened,
//           notifications since the last call). A FrameLayout's children are stacked: the last is on top.
//   Input   Tap(view), TapRow(list, position), Type(view, text), TapMenuItem(item), TapUp(),
//           TapDialogButton(dialog, label), TapDialogItem(dialog, index), Back().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable { }

    public static class Extensions
    {
        /// <summary>
        /// A plain C# cast, so an object that is not already a TResult throws InvalidCastException,
        /// whereas Mono.Android's JavaCast checks the Java object and can return a new wrapper of
        /// the requested type.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    // Called by the app's Resource.designer.cs; library resource ids need no update here.
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }

    public static class AndroidHost
    {
        static readonly object gate = new object();
        static readonly List<string> events = new List<string>();
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly Dictionary<int, Notification> Shown = new Dictionary<int, Notification>();
        internal static readonly Dictionary<string, string> ContentUris = new Dictionary<string, string>();
        static readonly Dictionary<Type, (Service service, IBinder binder, List<Context> clients)> services = new Dictionary<Type, (Service, IBinder, List<Context>)>();
        static bool inBackground;
        static string dataDirectory, resourcesDirectory, packageName;

        public static string DataDirectory
        {
            get => dataDirectory ??= Path.Combine(Path.GetTempPath(), "android-host");
            set => dataDirectory = value;
        }
        public static string ResourcesDirectory
        {
            get => resourcesDirectory ??= Path.Combine(System.AppContext.BaseDirectory, "Resources");
            set { resourcesDirectory = value; Res.Reset(); }
        }
        public static string PackageName
        {
            get => packageName ??= ManifestPackage() ?? (App?.GetName().Name ?? "app").ToLowerInvariant();
            set => packageName = value;
        }
        public static Func<Intent, string> FileRequest { get; set; }
        public static TextWriter LogCat { get; set; } = TextWriter.Null;
        static Assembly app;

        // The app's assembly. Setting it makes the calling thread the main thread and, as in Android's app
        // sandbox, the app's .NET home (MyDocuments, LocalApplicationData) its files folder.
        public static Assembly App
        {
            get => app;
            set
            {
                app = value;
                Looper.Main.Attach();
                var home = Dir(Path.Combine(PrivateDir, "files"));
                Dir(Path.Combine(home, "Documents"));
                System.Environment.SetEnvironmentVariable("HOME", home);
                System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir(Path.Combine(home, ".local", "share")));
                System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
            }
        }

        internal static Android.App.Application AppContext { get; } = new Android.App.Application();
        internal static ClipboardManager Clipboard { get; } = new ClipboardManager();
        internal static string ExternalStorage => Dir(Path.Combine(DataDirectory, "sdcard"));
        internal static string PrivateDir => Dir(Path.Combine(DataDirectory, "data", PackageName));
        internal static string Dir(string path) { Directory.CreateDirectory(path); return path; }

        static string ManifestPackage()
        {
            foreach (var f in new[] { Path.Combine(ResourcesDirectory, "..", "Properties", "AndroidManifest.xml"), Path.Combine(ResourcesDirectory, "..", "AndroidManifest.xml") })
                if (File.Exists(f)) return (string)XDocument.Load(f).Root?.Attribute("package");
            return null;
        }

        // ---- running the app ----

        public static void Launch(Assembly app)
        {
            App = app;
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + app.GetName().Name);
            StartActivity(new Intent(AppContext, launcher));
        }

        public static void StartActivity(Intent intent) => Start(null, intent, -1);
        public static Type Resolve(Intent intent) => intent.Component ?? FindActivity(intent);

        public static void Home()
        {
            inBackground = true;
            var top = Top;
            if (top == null) return;
            if (top.State == Activity.Resumed) top.PerformPause();
            if (top.State == Activity.Started) top.PerformStop();
        }

        public static void Open()
        {
            var top = Top;
            if (top == null) { Launch(app); return; }
            inBackground = false;
            Bring(top);
        }

        public static bool RunUntilIdle(TimeSpan timeout) => Looper.Main.RunUntilIdle(timeout);

        internal static Activity Top => Stack.Count == 0 ? null : Stack[Stack.Count - 1];

        internal static void Start(Context from, Intent intent, int requestCode)
        {
            var type = intent.Component ?? FindActivity(intent);
            Looper.Main.Post(() => Launch(type, intent, from as Activity, requestCode));
        }

        /// <summary>
        /// Matches only an intent filter's action and MIME type, ignoring categories and data
        /// schemes, and takes the first matching activity type; Android also checks categories and
        /// data, and asks the person to choose when several activities match.
        /// </summary>
        static Type FindActivity(Intent intent)
        {
            if (App == null || intent.Action == null) return null;
            foreach (var t in App.GetTypes())
                foreach (var f in t.GetCustomAttributes<IntentFilterAttribute>())
                    if (typeof(Activity).IsAssignableFrom(t) && f.Actions.Contains(intent.Action) && MimeMatches(f.DataMimeType, intent.Type))
                        return t;
            return null;
        }

        static bool MimeMatches(string filter, string type)
        {
            if (filter == null) return true;
            if (type == null) return false;
            if (type == "*/*") return true;
            return filter.EndsWith("/*") ? type.StartsWith(filter.Substring(0, filter.Length - 1), StringComparison.OrdinalIgnoreCase) : string.Equals(filter, type, StringComparison.OrdinalIgnoreCase);
        }

        static void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            inBackground = false;
            var mode = type?.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
            var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            // Only SingleInstance, and SingleTop when the activity is already on top, reuse an
            // existing instance; SingleTask starts a new one each time, unlike Android, which
            // brings the existing instance forward and finishes the activities above it.
            if (existing != null && (mode == Android.Content.PM.LaunchMode.SingleInstance || (mode == Android.Content.PM.LaunchMode.SingleTop && existing == Top)))
            {
                // The reused activity is brought forward without the new intent being passed to
                // it, whereas Android delivers that intent through OnNewIntent.
                Bring(existing);
                return;
            }
            var top = Top;
            var activity = type != null ? (Activity)Activator.CreateInstance(type) : new OtherAppActivity();
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            if (top != null && top.State == Activity.Resumed) top.PerformPause();
            Stack.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing) { activity.PerformStart(); activity.PerformResume(); }
            if (top != null && top.State == Activity.Started) top.PerformStop();
        }

        static void Bring(Activity activity)
        {
            var top = Top;
            if (top != activity)
            {
                if (top != null && top.State == Activity.Resumed) top.PerformPause();
                Stack.Remove(activity);
                Stack.Add(activity);
            }
            if (activity.State == Activity.Created) { activity.PerformRestart(); activity.PerformStart(); }
            if (activity.State == Activity.Started) activity.PerformResume();
            if (top != null && top != activity && top.State == Activity.Started) top.PerformStop();
        }

        internal static void Finish(Activity activity)
        {
            if (!Stack.Contains(activity)) return;
            bool wasTop = activity == Top;
            if (activity.State == Activity.Resumed) activity.PerformPause();
            Stack.Remove(activity);
            var caller = activity.Caller != null && activity.RequestCode >= 0 && Stack.Contains(activity.Caller) ? activity.Caller : null;
            var below = Top;
            if (wasTop && below != null && !inBackground)
            {
                if (below.State == Activity.Created) { below.PerformRestart(); below.PerformStart(); }
                if (caller == below) { below.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData); caller = null; }
                if (below.State == Activity.Started) below.PerformResume();
            }
            // A caller that is not directly below the finished activity gets its result here at
            // once, while it is not in front; Android holds the result until the caller comes back
            // to the front.
            caller?.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (activity.State == Activity.Started) activity.PerformStop();
            activity.PerformDestroy();
            Unbind(activity);
        }

        // ---- services ----

        internal static bool Bind(Context client, Intent intent, IServiceConnection connection)
        {
            var type = intent.Component;
            if (type == null) return false;
            if (!services.TryGetValue(type, out var entry))
            {
                var service = (Service)Activator.CreateInstance(type, true);
                service.OnCreate();
                entry = (service, service.OnBind(intent), new List<Context>());
                services[type] = entry;
            }
            entry.clients.Add(client);
            var name = new ComponentName(PackageName, type.FullName);
            Looper.Main.Post(() => connection.OnServiceConnected(name, entry.binder));
            return true;
        }

        static void Unbind(Context client)
        {
            foreach (var type in services.Keys.ToList())
            {
                var entry = services[type];
                entry.clients.RemoveAll(c => c == client);
                if (entry.clients.Count == 0) { services.Remove(type); entry.service.OnDestroy(); entry.service.StopForeground(true); }
            }
        }

        // ---- screen state ----

        internal static void Event(string text) { lock (gate) events.Add(text); }

        public static IReadOnlyList<string> TakeEvents()
        {
            lock (gate) { var list = events.ToList(); events.Clear(); return list; }
        }

        public static bool InBackground => inBackground;
        public static Activity CurrentActivity => Top;
        public static IReadOnlyList<Activity> Activities => Stack.ToList();
        public static View ContentView(Activity activity) => activity.ContentView;
        public static Intent ForeignIntent(Activity activity) => (activity as OtherAppActivity)?.Intent;
        public static Page TopPage(Activity activity) => (activity as FormsApplicationActivity)?.Platform?.TopPage;
        public static View Renderer(Element element) => Stack.OfType<FormsApplicationActivity>().Select(a => a.Platform?.RendererOf(element)).FirstOrDefault(r => r != null);
        public static View CellView(Cell cell) => (Top as FormsApplicationActivity)?.Platform?.CellView(cell);
        public static bool ActionBarHidden(Activity activity) => activity.HostActionBar.Hidden;
        public static bool ActionBarUp(Activity activity) => activity.HostActionBar.HomeAsUp || (activity as FormsApplicationActivity)?.Platform?.CanGoBack == true;
        public static IReadOnlyDictionary<int, Notification> Notifications { get { lock (Shown) return new Dictionary<int, Notification>(Shown); } }

        public static IReadOnlyList<View> Children(View view) => (view as ViewGroup)?.ChildList.ToList() ?? new List<View>();
        public static IReadOnlyList<View> Rows(View list) => (list as IRowSource)?.Rows() ?? new List<View>();
        public static View Header(View list, int position) => (list as com.refractored.components.stickylistheaders.StickyListHeadersListView)?.HeaderAt(position);
        public static string IdName(View view) => view.Id == 0 ? null : Res.Name("Id", view.Id);
        public static string ClassName(View view) => (view as XmlViewGroup)?.TagName ?? view.GetType().Name;
        public static string Text(View view) => view is SearchView s ? (s.Expanded ? s.Query : null) : (view as TextView)?.Text;
        public static bool Clickable(View view) => view.HasClick || view is SearchView;
        public static string ImageName(View imageView) => imageView is ImageView i ? (i.ImageResource != 0 ? Res.Name("Drawable", i.ImageResource) ?? i.ImageResource.ToString() : i.Bitmap?.Path) : null;

        public static IReadOnlyList<IMenuItem> OptionsMenu()
        {
            var top = Top;
            if (top == null) return new List<IMenuItem>();
            top.PrepareOptionsMenu();
            return top.MenuShown ? Items(top.OptionsMenu) : new List<IMenuItem>();
        }
        public static ActionMode ActionMode => Top?.CurrentActionMode;
        public static PopupMenu PopupMenu => Top?.ShownPopup;
        public static IReadOnlyList<IMenuItem> Items(IMenu menu) => ((HostMenu)menu).Items.Where(i => i.Visible).Cast<IMenuItem>().ToList();
        public static string Title(IMenuItem item) => ((HostMenuItem)item).TitleText;

        public static IReadOnlyList<Dialog> Dialogs => Top?.ShownDialogs.ToList() ?? new List<Dialog>();
        public static string DialogTitle(Dialog dialog) => (dialog as AlertDialog)?.TitleText;
        public static string DialogMessage(Dialog dialog) => (dialog as AlertDialog)?.MessageText;
        public static IReadOnlyList<string> DialogButtons(Dialog dialog) => (dialog as AlertDialog)?.Buttons.Select(b => b.Text).ToList() ?? new List<string>();
        public static IReadOnlyList<string> DialogItems(Dialog dialog) => (dialog as AlertDialog)?.ItemTexts?.ToList() ?? new List<string>();
        public static View DialogView(Dialog dialog) => (dialog as AlertDialog)?.CustomView ?? (dialog.Window as HostWindow)?.Content;

        public static string Describe(Notification n) => n.Title + ": " + n.Text;

        public static string Describe(Intent intent)
        {
            var target = intent.GetExtra(Intent.ExtraIntent) as Intent;
            if (target != null) return "chooser \"" + intent.GetStringExtra(Intent.ExtraTitle) + "\" for " + Describe(target);
            var parts = new List<string> { intent.Action ?? intent.Component?.Name };
            if (intent.Type != null) parts.Add("type " + intent.Type);
            if (intent.Data != null) parts.Add("data " + intent.Data);
            foreach (var e in intent.Extras)
                parts.Add(e.Key + "=" + (e.Value is System.Collections.IEnumerable list && !(e.Value is string) ? "[" + string.Join(", ", list.Cast<object>()) + "]" : e.Value));
            return string.Join(", ", parts);
        }

        // ---- input ----

        // A touch goes to the first view from the tapped one up that takes clicks; a list row gets its list's item click.
        public static bool Tap(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.HasClick || v is SearchView)
                {
                    if (!v.Enabled) return false;
                    if (v is SearchView search) search.Toggle(); else v.PerformClick();
                    return true;
                }
                if (v.Parent is IRowSource rows)
                {
                    int i = rows.Rows().ToList().IndexOf(v);
                    return i >= 0 && rows.Tap(i);
                }
            }
            return false;
        }

        public static bool TapRow(View list, int position) => list is IRowSource rows && rows.Tap(position);

        public static void Type(View view, string text)
        {
            if (view is SearchView search) search.Submit(text);
            else if (view is TextView t) t.Text = text;
        }

        public static void TapMenuItem(IMenuItem item)
        {
            var top = Top;
            var menu = ((HostMenuItem)item).Menu;
            if (top?.ShownPopup?.Menu == menu) top.ShownPopup.Click(item);
            else if (top?.CurrentActionMode?.Menu == menu) ((HostActionMode)top.CurrentActionMode).Click(item);
            else top?.OnOptionsItemSelected(item);
        }

        public static void TapUp() => Top?.OnOptionsItemSelected(new HostMenuItem(null, HostMenuItem.HomeId, 0, null));

        public static void TapDialogButton(Dialog dialog, string label) => ((AlertDialog)dialog).ClickButton(label);
        public static void TapDialogItem(Dialog dialog, int index) => ((AlertDialog)dialog).ClickItem(index);

        public static void Back()
        {
            var top = Top;
            if (top == null) return;
            var dialog = top.ShownDialogs.LastOrDefault();
            if (dialog != null) { dialog.Cancel(); return; }
            if (top.ShownPopup != null) { top.ShownPopup = null; return; }
            if (top.CurrentActionMode != null) { top.CurrentActionMode.Finish(); return; }
            top.OnBackPressed();
        }
    }

    // Something whose child rows come from an adapter (ListView, StickyListHeadersListView).
    internal interface IRowSource
    {
        IReadOnlyList<View> Rows();
        bool Tap(int position);
    }

    // The main thread's loop: runs posted work, and is the SynchronizationContext of the main thread.
    internal sealed class Looper : SynchronizationContext
    {
        internal static readonly Looper Main = new Looper();
        readonly Queue<Action> queue = new Queue<Action>();
        int threadId = -1, background, asyncOperations;

        internal bool IsMainThread => Thread.CurrentThread.ManagedThreadId == threadId;

        internal void Attach()
        {
            if (threadId == -1) threadId = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(this);
        }

        internal void Post(Action action)
        {
            lock (queue) { queue.Enqueue(action); Monitor.PulseAll(queue); }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        /// <summary>
        /// Unlike the base SynchronizationContext, which runs the callback at once on the calling
        /// thread, this queues a call from another thread for the main thread and blocks until
        /// RunUntilIdle has run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Post(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>
        /// Returns this same loop, where the base class returns a new SynchronizationContext.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref asyncOperations);
        public override void OperationCompleted() => Interlocked.Decrement(ref asyncOperations);
        internal void BackgroundStarted() => Interlocked.Increment(ref background);
        internal void BackgroundEnded() => Interlocked.Decrement(ref background);

        // Idle: nothing posted, no worker busy, and any async method still open has been quiet a moment
        // (it waits for the person, e.g. on a dialog).
        internal bool RunUntilIdle(TimeSpan timeout)
        {
            // Unlike Android's Looper.loop, which never returns, this loop stops once idle or
            // after the timeout; when the queue empties it syncs each Forms activity's platform
            // once before testing for idle, and waits at most 10 ms between checks.
            Attach();
            var end = DateTime.UtcNow + timeout;
            DateTime? quiet = null;
            bool synced = false;
            while (true)
            {
                Action next = null;
                lock (queue) if (queue.Count > 0) next = queue.Dequeue();
                if (next != null)
                {
                    quiet = null;
                    synced = false;
                    next();
                    continue;
                }
                if (!synced)
                {
                    synced = true;
                    foreach (var a in AndroidHost.Stack.OfType<FormsApplicationActivity>().ToList()) a.Platform?.Sync();
                    continue;
                }
                if (!Busy())
                {
                    if (Volatile.Read(ref asyncOperations) <= 0) return true;
                    quiet ??= DateTime.UtcNow;
                    if (DateTime.UtcNow - quiet > TimeSpan.FromMilliseconds(AndroidHost.Dialogs.Count > 0 ? 300 : 1500)) return true;
                }
                else quiet = null;
                if (DateTime.UtcNow > end) return false;
                lock (queue) if (queue.Count == 0) Monitor.Wait(queue, 10);
            }
        }

        bool Busy()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            int busy = max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
            return Volatile.Read(ref background) > 0 || busy > 0 || ThreadPool.PendingWorkItemCount > 0;
        }
    }

    // The app's resources: ids from its Resource class (found by reflection), files under ResourcesDirectory.
    internal static class Res
    {
        static Dictionary<string, Dictionary<string, int>> ids;
        static Assembly idsOf;
        static Dictionary<string, string> strings;
        static int nextId = 0x7f100000;

        internal static void Reset() { strings = null; }

        /// <summary>
        /// Ids come from the public static int fields of the app's top-level Resource class and are
        /// rebuilt when App changes; a name missing from them gets a fresh id from nextId when
        /// asked with create, whereas Android's ids are fixed when the app is built.
        /// </summary>
        static Dictionary<string, int> Kind(string kind)
        {
            if (ids == null || idsOf != AndroidHost.App)
            {
                idsOf = AndroidHost.App;
                ids = new Dictionary<string, Dictionary<string, int>>();
                var resource = AndroidHost.App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
                foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
                    ids[nested.Name] = nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int))
                        .GroupBy(f => f.Name).ToDictionary(g => g.Key, g => (int)g.First().GetValue(null));
            }
            if (!ids.TryGetValue(kind, out var map)) ids[kind] = map = new Dictionary<string, int>();
            return map;
        }

        internal static string Name(string kind, int id) => Kind(kind).FirstOrDefault(p => p.Value == id).Key;

        internal static int Id(string kind, string name, bool create = false)
        {
            var map = Kind(kind);
            if (map.TryGetValue(name, out int id)) return id;
            if (!create) return 0;
            return map[name] = nextId++;
        }

        // "@+id/x", "@id/x", "@string/x", "@drawable/x" -> id; 0 when it is not a reference.
        internal static int Ref(string value, bool create = false)
        {
            if (value == null || !value.StartsWith("@")) return 0;
            var parts = value.TrimStart('@', '+').Split('/');
            if (parts.Length != 2) return 0;
            var kind = char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1);
            return Id(kind, parts[1], create);
        }

        /// <summary>
        /// Reads only the exact folder named and takes the first file whose name without extension
        /// matches, ignoring case; Android chooses among qualified folders such as drawable-hdpi by
        /// the device's configuration.
        /// </summary>
        internal static string File(string folder, string name)
        {
            var dir = Path.Combine(AndroidHost.ResourcesDirectory, folder);
            var found = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            return found ?? throw new FileNotFoundException("resource " + folder + "/" + name + " not found in " + AndroidHost.ResourcesDirectory);
        }

        internal static string File(string folder, string kind, int id) =>
            File(folder, Name(kind, id) ?? throw new ArgumentException("no " + kind + " resource with id " + id));

        internal static string String(int id)
        {
            // An unknown id throws ArgumentException and a missing string KeyNotFoundException,
            // where Android's Resources throws Resources.NotFoundException for both.
            var name = Name("String", id) ?? throw new ArgumentException("no string resource with id " + id);
            return Text("@string/" + name) ?? throw new KeyNotFoundException("string " + name + " not found in Resources/values");
        }

        internal static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/")) return value;
            var name = value.Substring(8);
            if (strings == null)
            {
                strings = new Dictionary<string, string>();
                var dir = Path.Combine(AndroidHost.ResourcesDirectory, "values");
                if (Directory.Exists(dir))
                    foreach (var f in Directory.GetFiles(dir, "*.xml"))
                        foreach (var s in XDocument.Load(f).Root.Elements("string"))
                            strings[(string)s.Attribute("name")] = s.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
            }
            return strings.TryGetValue(name, out var text) ? text : null;
        }

        // An attribute by local name, whatever its namespace prefix (android:, app:, none).
        internal static string Attr(XElement e, string name) => (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
    }
}
