// Stand-in for Android: Android.App of Mono.Android (activities, fragments, dialogs, services,
// notifications), driven by the host (AndroidHost in Runtime.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    /// <summary>
    /// Only Ok is defined in this stub, unlike Mono.Android, whose Result also has Canceled and
    /// FirstUser.
    /// </summary>
    public enum Result { Ok = -1 }
    public enum FragmentTransit { FragmentOpen = 4097, FragmentFade = 4099 }
    public enum StartCommandResult { Sticky = 1 }
    [Flags] public enum StartCommandFlags { }
    [Flags] public enum PendingIntentFlags { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Type ParentActivity { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        internal string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        /// <summary>
        /// The name argument is discarded in this stub, unlike Mono.Android, where the attribute
        /// keeps it as its Name.
        /// </summary>
        public MetaDataAttribute(string name) { }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    public class Application : ContextWrapper
    {
        internal Application() { }
        public static Context Context => AndroidHost.AppContext;
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        internal bool HomeAsUp, Hidden;
        public abstract void SetDisplayHomeAsUpEnabled(bool showHomeAsUp);
        public abstract void SetDisplayShowHomeEnabled(bool showHome);
        public abstract void SetDisplayShowTitleEnabled(bool showTitle);
        public abstract void SetTitle(int resId);
        public abstract void SetSubtitle(int resId);
        /// <summary>
        /// Does nothing in this stub, and HostActionBar does not override it; on Android it enables
        /// or disables the home button in the action bar.
        /// </summary>
        public virtual void SetHomeButtonEnabled(bool enabled) { }
    }

    sealed class HostActionBar : ActionBar
    {
        public override void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
        /// <summary>
        /// Showing the home icon and the title are ignored in this stub; on Android these two calls
        /// change what the action bar displays.
        /// </summary>
        public override void SetDisplayShowHomeEnabled(bool showHome) { }
        public override void SetDisplayShowTitleEnabled(bool showTitle) { }
        public override void SetTitle(int resId) => Title = Res.String(resId);
        public override void SetSubtitle(int resId) => Subtitle = Res.String(resId);
    }

    // The life cycle is run by AndroidHost: Perform* call the On* callbacks in Android's order.
    public class Activity : ContextThemeWrapper
    {
        internal const int Created = 1, Started = 2, Resumed = 3;
        internal int State;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode;
        internal Intent ResultData;
        internal View ContentView;
        internal readonly HostActionBar HostActionBar = new HostActionBar();
        internal readonly HostMenu OptionsMenu;
        internal bool MenuShown;
        bool menuCreated, menuDirty = true, menuPosted;
        internal ActionMode CurrentActionMode;
        internal PopupMenu ShownPopup;
        internal readonly List<Dialog> ShownDialogs = new List<Dialog>();
        readonly HostFragmentManager fragments;
        readonly HostWindow window = new HostWindow();

        public Activity()
        {
            OptionsMenu = new HostMenu(this);
            fragments = new HostFragmentManager(this);
            HostActionBar.Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
        }

        public Intent Intent { get; set; }
        public ActionBar ActionBar => HostActionBar;
        public FragmentManager FragmentManager => fragments;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public Window Window => window;
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed()
        {
            if (!FragmentManager.PopBackStackImmediate()) Finish();
        }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Looper.Main.Post(() => AndroidHost.Finish(this));
        }

        public virtual void SetContentView(int layoutResID) => ContentView = LayoutInflater.Inflate(layoutResID, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.Start(this, intent, requestCode);
        public void SetResult(Result resultCode) => ResultCode = resultCode;
        internal void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        /// <summary>
        /// Every permission is reported as granted, without any prompt, on the next turn of the
        /// main loop; on Android the person is asked and may deny some of them.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Looper.Main.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray()));

        public virtual void InvalidateOptionsMenu()
        {
            menuDirty = true;
            if (menuPosted) return;
            menuPosted = true;
            Looper.Main.Post(() => { menuPosted = false; if (State == Resumed) PrepareOptionsMenu(); });
        }

        internal void PrepareOptionsMenu()
        {
            if (!menuDirty) return;
            menuDirty = false;
            if (!menuCreated) menuCreated = OnCreateOptionsMenu(OptionsMenu);
            MenuShown = menuCreated && OnPrepareOptionsMenu(OptionsMenu);
        }

        public virtual ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            CurrentActionMode?.Finish();
            var mode = new HostActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu)) return null;
            callback.OnPrepareActionMode(mode, mode.Menu);
            return CurrentActionMode = mode;
        }

        /// <summary>
        /// OnCreate always gets a null bundle here; on Android it gets the saved instance state
        /// when the activity is recreated.
        /// </summary>
        internal void PerformCreate() { State = Created; OnCreate(null); }
        internal void PerformRestart() => OnRestart();
        internal void PerformStart() { OnStart(); State = Started; }
        internal void PerformResume() { OnResume(); State = Resumed; fragments.DispatchResume(); InvalidateOptionsMenu(); }
        internal void PerformPause() { fragments.DispatchPause(); OnPause(); State = Started; }
        internal void PerformStop() { OnStop(); State = Created; }
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal virtual void PerformDestroy()
        {
            OnDestroy();
            State = 0;
            ShownDialogs.Clear();
            ShownPopup = null;
            CurrentActionMode = null;
        }
    }

    // An activity of another app on the phone (mail, viewer, camera, file picker, settings). The camera and
    // the pickers answer at once with the file the person names (AndroidHost.FileRequest); the others stay
    // on screen until Back.
    sealed class OtherAppActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            AndroidHost.Event("Opened in another app: " + AndroidHost.Describe(Intent));
            var action = Intent.Action;
            if (RequestCode < 0 || (action != Android.Provider.MediaStore.ActionImageCapture && action != Intent.ActionPick && action != Intent.ActionGetContent))
                return;
            var path = AndroidHost.FileRequest?.Invoke(Intent);
            if (path != null && File.Exists(path))
            {
                if (action == Android.Provider.MediaStore.ActionImageCapture)
                {
                    var output = Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                    var target = output == null ? null : AndroidHost.ContentUris.TryGetValue(output.ToString(), out var p) ? p : output.Path;
                    if (target != null) File.Copy(path, target, true);
                    SetResult(Result.Ok);
                }
                else SetResult(Result.Ok, new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(path))));
            }
            Finish();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal readonly Context Owner;
        internal bool Cancelable = true;
        readonly HostWindow window = new HostWindow();

        internal Dialog(Context context) { Owner = context; }
        /// <summary>
        /// The theme resource id is ignored in this stub, unlike Android, which applies that theme
        /// to the dialog.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }

        public Window Window => window;
        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Ignored in this stub; on Android it sets whether a touch outside the dialog cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void Show()
        {
            var list = ((Owner as Activity) ?? AndroidHost.Top)?.ShownDialogs;
            if (list != null && !list.Contains(this)) list.Add(this);
        }

        public void Dismiss() => ((Owner as Activity) ?? AndroidHost.Top)?.ShownDialogs.Remove(this);

        internal virtual void Cancel()
        {
            if (Cancelable) Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        internal string TitleText, MessageText;
        internal View CustomView;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        internal string[] ItemTexts;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal Action Cancelled;

        internal AlertDialog(Context context) : base(context) { }

        internal void ClickButton(string label)
        {
            var button = Buttons.FirstOrDefault(b => string.Equals(b.Text?.Trim(), label?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (button.Text == null) throw new ArgumentException("no button \"" + label + "\" in the dialog");
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
        }

        internal void ClickItem(int index)
        {
            ItemHandler?.Invoke(this, new DialogClickEventArgs(index));
            Dismiss();
        }

        internal override void Cancel()
        {
            if (!Cancelable) return;
            Dismiss();
            Cancelled?.Invoke();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.TitleText = title; return this; }
            public Builder SetMessage(string message) { dialog.MessageText = message; return this; }
            public Builder SetView(View view) { dialog.CustomView = view; return this; }
            public Builder SetCancelable(bool cancelable) { dialog.Cancelable = cancelable; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -2, handler);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, -1, handler);
            internal Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.ItemTexts = items; dialog.ItemHandler = handler; return this; }
            internal Builder OnCancel(Action cancelled) { dialog.Cancelled = cancelled; return this; }

            Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Buttons.RemoveAll(b => b.Which == which);
                dialog.Buttons.Add((text, which, handler));
                dialog.Buttons.Sort((a, b) => a.Which.CompareTo(b.Which));
                return this;
            }

            /// <summary>
            /// Always shows the one dialog this builder has been filling, so a second Show gives
            /// back the same instance; on Android each Show creates a new AlertDialog.
            /// </summary>
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        internal DatePickerDialog(Context context) : base(context) { }
    }

    public class Fragment : Java.Lang.Object
    {
        internal int ContainerId, FragmentId;
        internal bool Created, IsResumed;

        public Fragment() { }
        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager => Activity?.FragmentManager;
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
    }

    public class ListFragment : Fragment
    {
        IListAdapter adapter;

        public IListAdapter ListAdapter
        {
            get => adapter;
            set { adapter = value; if (ListView != null) ListView.Adapter = value; }
        }

        public ListView ListView { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ListView = new ListView(Activity) { Adapter = adapter, Owner = this };
            return ListView;
        }

        public virtual void OnListItemClick(ListView l, View v, int position, long id) { }
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        public event EventHandler BackStackChanged;
        public abstract Fragment FindFragmentById(int id);
        public abstract FragmentTransaction BeginTransaction();
        public abstract bool PopBackStackImmediate();
        internal void RaiseBackStackChanged() => BackStackChanged?.Invoke(this, EventArgs.Empty);
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Remove(Fragment fragment);
        public abstract FragmentTransaction AddToBackStack(string name);
        public abstract FragmentTransaction SetTransition(FragmentTransit transit);
        public abstract int Commit();
    }

    // Fragments sit in a container view (found by id); transactions run on the main loop after Commit,
    // and back-stack entries are undone by PopBackStackImmediate.
    sealed class HostFragmentManager : FragmentManager
    {
        readonly Activity activity;
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<List<(char Op, int Container, Fragment Fragment)>> backStack = new List<List<(char, int, Fragment)>>();
        internal readonly Dictionary<int, ViewGroup> Containers = new Dictionary<int, ViewGroup>();

        internal HostFragmentManager(Activity activity) { this.activity = activity; }

        public override Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.FragmentId == id);
        public override FragmentTransaction BeginTransaction() => new HostTransaction(this);

        public override bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            var ops = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            for (int i = ops.Count - 1; i >= 0; i--)
            {
                var (op, container, fragment) = ops[i];
                if (op == '+') Detach(fragment); else Attach(fragment, container);
            }
            RaiseBackStackChanged();
            return true;
        }

        internal void Run(List<(char Op, int Container, Fragment Fragment)> ops, bool addToBackStack)
        {
            var done = new List<(char, int, Fragment)>();
            foreach (var (op, container, fragment) in ops)
            {
                if (op == 'r')
                    foreach (var old in added.Where(f => f.ContainerId == container).ToList()) { Detach(old); done.Add(('-', container, old)); }
                if (op == '-') { if (added.Contains(fragment)) { Detach(fragment); done.Add(('-', fragment.ContainerId, fragment)); } }
                else { Attach(fragment, container); done.Add(('+', container, fragment)); }
            }
            if (addToBackStack) { backStack.Add(done); RaiseBackStackChanged(); }
        }

        void Attach(Fragment f, int containerId)
        {
            f.Activity = activity;
            f.ContainerId = f.FragmentId = containerId;
            added.Add(f);
            if (!f.Created) { f.Created = true; f.OnCreate(null); }
            var container = Container(containerId);
            f.View = f.OnCreateView(activity.LayoutInflater, container, null);
            if (f.View != null) container?.AddView(f.View);
            if (activity.State == Activity.Resumed) { f.IsResumed = true; f.OnResume(); }
        }

        void Detach(Fragment f)
        {
            if (f.IsResumed) { f.IsResumed = false; f.OnPause(); }
            (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
            f.View = null;
            added.Remove(f);
        }

        ViewGroup Container(int id) =>
            activity.ContentView?.FindViewById<ViewGroup>(id) ?? (Containers.TryGetValue(id, out var g) ? g : null);

        // A <fragment> tag met by the LayoutInflater: the fragment is created at once, its view replaces the tag.
        internal View FromLayout(Fragment f, int fragmentId, ViewGroup parent)
        {
            f.Activity = activity;
            f.ContainerId = parent?.Id ?? 0;
            f.FragmentId = fragmentId != 0 ? fragmentId : f.ContainerId;
            added.Add(f);
            f.Created = true;
            f.OnCreate(null);
            f.View = f.OnCreateView(activity.LayoutInflater, parent, null);
            if (f.View != null && fragmentId != 0 && f.View.Id == 0) f.View.Id = fragmentId;
            if (f.View is ViewGroup g && g.Id != 0) Containers[g.Id] = g;
            if (activity.State == Activity.Resumed) Looper.Main.Post(() => { if (added.Contains(f) && !f.IsResumed) { f.IsResumed = true; f.OnResume(); } });
            return f.View;
        }

        internal void DispatchResume()
        {
            foreach (var f in added.ToList()) if (!f.IsResumed && added.Contains(f)) { f.IsResumed = true; f.OnResume(); }
        }

        internal void DispatchPause()
        {
            foreach (var f in added.ToList()) if (f.IsResumed) { f.IsResumed = false; f.OnPause(); }
        }

        sealed class HostTransaction : FragmentTransaction
        {
            readonly HostFragmentManager manager;
            readonly List<(char, int, Fragment)> ops = new List<(char, int, Fragment)>();
            bool backStack;

            internal HostTransaction(HostFragmentManager manager) { this.manager = manager; }

            public override FragmentTransaction Add(int containerViewId, Fragment fragment) { ops.Add(('+', containerViewId, fragment)); return this; }
            public override FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add(('r', containerViewId, fragment)); return this; }
            public override FragmentTransaction Remove(Fragment fragment) { ops.Add(('-', 0, fragment)); return this; }
            /// <summary>
            /// The name is dropped in this stub; on Android it labels the back stack entry so that
            /// it can be found or popped by name.
            /// </summary>
            public override FragmentTransaction AddToBackStack(string name) { backStack = true; return this; }
            /// <summary>
            /// Ignored in this stub, so no transition is applied; on Android it sets the animation
            /// for the transaction.
            /// </summary>
            public override FragmentTransaction SetTransition(FragmentTransit transit) => this;

            public override int Commit()
            {
                Looper.Main.Post(() => manager.Run(ops, backStack));
                // Always returns 0 here; on Android Commit returns the back stack entry id when
                // AddToBackStack was called, and a negative number otherwise.
                return 0;
            }
        }
    }

    public abstract class Service : ContextWrapper
    {
        readonly List<int> foreground = new List<int>();

        protected Service() { }
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public void StartForeground(int id, Notification notification)
        {
            lock (AndroidHost.Shown) { AndroidHost.Shown[id] = notification; foreground.Add(id); }
            AndroidHost.Event("Notification: " + AndroidHost.Describe(notification));
        }

        public void StopForeground(bool removeNotification)
        {
            if (!removeNotification) return;
            lock (AndroidHost.Shown) { foreach (var id in foreground) AndroidHost.Shown.Remove(id); foreground.Clear(); }
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        /// <summary>
        /// The icon argument is ignored in this stub; on Android it becomes the notification's
        /// small icon.
        /// </summary>
        public Notification(int icon, string tickerText) { Title = tickerText; }

        /// <summary>
        /// The content intent is ignored in this stub, so nothing opens when the notification is
        /// clicked, unlike Android.
        /// </summary>
        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            Title = contentTitle;
            Text = contentText;
        }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;
        /// <summary>
        /// Builds a new PendingIntent on each call and ignores the request code and flags; on
        /// Android a matching existing PendingIntent can be returned, and the flags change that
        /// lookup.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }
}
