// Stand-in for Android: Xamarin.Forms.Platform.Android (Forms, ExportRenderer, ExportCell, the activities
// and renderers the app builds on). Xamarin.Forms core is the real package; this is its Android platform:
// main-thread dispatch, DependencyService registration, alerts and action sheets as device dialogs,
// pages set by SetPage and pushed modally, and a renderer for each element with an exported renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AActivity = global::Android.App.Activity;
using AContext = global::Android.Content.Context;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { Element = handler; Renderer = target; }
        internal Type Element { get; }
        internal Type Renderer { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { Cell = handler; Renderer = target; }
        internal Type Cell { get; }
        internal Type Renderer { get; }
    }

    public static class Forms
    {
        internal static readonly Dictionary<Type, Type> Renderers = new Dictionary<Type, Type>();
        internal static readonly Dictionary<Type, Type> CellRenderers = new Dictionary<Type, Type>();
        static readonly object alerts = new object();
        static bool initialized;

        public static AContext Context { get; private set; }

        public static void Init(AContext activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Looper.Main.Attach();
            if (initialized) return;
            initialized = true;
            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo();
            // The idiom is always Phone here, where Xamarin.Forms on Android picks Tablet on large
            // screens.
            Device.SetIdiom(TargetIdiom.Phone);
            var app = activity.GetType().Assembly;
            var register = typeof(DependencyService).GetMethods().First(m => m.Name == "Register" && m.GetGenericArguments().Length == 1);
            foreach (var d in app.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                register.MakeGenericMethod((Type)d.ConstructorArguments[0].Value).Invoke(null, null);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            // Renderers, cell renderers and dependencies are read only from the assembly of the
            // activity passed to the first Init, unlike Xamarin.Forms, which scans the loaded
            // assemblies.
            foreach (var r in app.GetCustomAttributes<ExportRendererAttribute>()) Renderers[r.Element] = r.Renderer;
            foreach (var c in app.GetCustomAttributes<ExportCellAttribute>()) CellRenderers[c.Cell] = c.Renderer;
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, a) => OnMain(() => FormsPlatform.ShowAlert(page, a)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(alerts, Page.ActionSheetSignalName, (page, a) => OnMain(() => FormsPlatform.ShowActionSheet(page, a)));
        }

        internal static void OnMain(Action action)
        {
            if (Looper.Main.IsMainThread) action(); else Looper.Main.Post(action);
        }
    }

    sealed class HostPlatformServices : IPlatformServices
    {
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !Looper.Main.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is always Light here, whereas Android follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => Looper.Main.Post(action);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every view measures as a fixed 100 by 40 in this stub, unlike Android, which measures
        /// the native view against the constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage();
        public void QuitApplication() { foreach (var a in AndroidHost.Activities) a.Finish(); }

        public void OpenUriAction(Uri uri) =>
            Forms.OnMain(() => (AndroidHost.CurrentActivity ?? Forms.Context).StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()))));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Body: case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        // Like a Handler's delayed post: the callback runs on the main thread until it returns false.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.Main.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    // Animations run to their end at once, in 16 ms steps, on the main thread.
    sealed class HostTicker : Ticker
    {
        bool on;
        protected override void EnableTimer()
        {
            on = true;
            // All steps run in one burst on the main thread, with at most 10000 signals of 16 ms
            // each, so an animation ends at once; Android ticks frame by frame in real time.
            Looper.Main.Post(() => { for (int i = 0; on && i < 10000; i++) SendSignals(16); });
        }
        protected override void DisableTimer() => on = false;
    }

    sealed class HostDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen size and scale are fixed values here, not read from the device display as on
        /// Android.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class HostSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary is returned, so the device styles Xamarin.Forms provides on Android,
        /// such as the title and body styles, are missing.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class HostStorage : IIsolatedStorageFile
    {
        static string P(string path) => Path.Combine(AndroidHost.Dir(Path.Combine(AndroidHost.PrivateDir, "isolated")), path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }
}

namespace Xamarin.Forms.Platform
{
    // Library resource ids, updated by the app's Resource.designer.cs.
    public partial class Resource
    {
        public partial class String
        {
            public static int ApplicationName;
            public static int Hello;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : AActivity
    {
        internal FormsPlatform Platform;

        public void SetPage(Page page) => (Platform ??= new FormsPlatform(this)).SetRoot(page);

        public override void OnBackPressed()
        {
            if (Platform?.HandleBack() == true) return;
            base.OnBackPressed();
        }

        public override bool OnOptionsItemSelected(global::Android.Views.IMenuItem item)
        {
            if (item.ItemId == global::Android.Views.HostMenuItem.HomeId && Platform?.HandleBack() == true) return true;
            return base.OnOptionsItemSelected(item);
        }

        internal override void PerformDestroy()
        {
            base.PerformDestroy();
            Platform?.SetRoot(null);
        }
    }

    public class AndroidActivity : FormsApplicationActivity { }

    // The pages of one activity: the root set by SetPage and the modal pages above it (the activity is the
    // INavigation under the root page's own navigation).
    sealed class FormsPlatform : INavigation
    {
        readonly FormsApplicationActivity activity;
        readonly List<Page> modals = new List<Page>();
        readonly Dictionary<Element, AView> renderers = new Dictionary<Element, AView>();
        readonly Dictionary<Cell, (CellRenderer Renderer, AView View)> cells = new Dictionary<Cell, (CellRenderer, AView)>();
        List<Page> appeared = new List<Page>();
        Page root;
        bool syncing, again;

        internal FormsPlatform(FormsApplicationActivity activity) { this.activity = activity; }

        internal Page TopPage => modals.LastOrDefault() ?? root;
        internal Page LeafPage => Chain().LastOrDefault();
        internal bool CanGoBack => modals.Count > 0 || (TopPage is NavigationPage n && n.StackDepth > 1);
        internal AView RendererOf(Element element) => renderers.TryGetValue(element, out var r) ? r : null;

        internal void SetRoot(Page page)
        {
            if (root != null && root.NavigationProxy.Inner == this) root.NavigationProxy.Inner = null;
            modals.Clear();
            root = page;
            if (page != null) page.NavigationProxy.Inner = this;
            Sync();
        }

        internal bool HandleBack()
        {
            var top = TopPage;
            if (top == null) return false;
            if (top.SendBackButtonPressed()) return true;
            if (modals.Count == 0) return false;
            PopModalAsync();
            return true;
        }

        List<Page> Chain()
        {
            var chain = new List<Page>();
            for (var page = TopPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage) chain.Add(page);
            return chain;
        }

        bool Owns(Page page)
        {
            Element e = page;
            while (e.Parent != null && !(e.Parent is Application)) e = e.Parent;
            return e == root || modals.Contains(e);
        }

        // After each piece of main-thread work: pages on screen get IsPlatformEnabled and Appearing/Disappearing,
        // new elements with an exported renderer get it (OnElementChanged), gone ones are detached.
        internal void Sync()
        {
            if (syncing) { again = true; return; }
            syncing = true;
            try
            {
                do
                {
                    again = false;
                    var live = new HashSet<Element>();
                    foreach (var page in new[] { root }.Concat(modals).Where(p => p != null))
                    {
                        live.Add(page);
                        foreach (var e in page.Descendants()) live.Add(e);
                    }
                    foreach (var page in live.OfType<Page>()) if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
                    foreach (var gone in renderers.Keys.Where(e => !live.Contains(e)).ToList())
                    {
                        var view = renderers[gone];
                        renderers.Remove(gone);
                        view.DetachFromWindow();
                    }
                    foreach (var e in live.OfType<VisualElement>().Where(e => !renderers.ContainsKey(e)).ToList())
                    {
                        var type = Lookup(Forms.Renderers, e.GetType());
                        if (type == null) continue;
                        // Only elements whose type or a base type has an exported renderer get
                        // one; Xamarin.Forms on Android also has built-in renderers for labels,
                        // buttons and other standard views.
                        var renderer = (AView)Activator.CreateInstance(type, true);
                        renderer.Context = activity;
                        renderers[e] = renderer;
                        ((IHostRenderer)renderer).SetElement(e);
                    }
                    var chain = Chain();
                    // As Forms does on SetPage, push and pop: the action bar shows only for a page in a NavigationPage, and the menu is rebuilt.
                    if (!chain.SequenceEqual(appeared))
                    {
                        activity.HostActionBar.Hidden = !chain.OfType<NavigationPage>().Any(n => n.CurrentPage != null && NavigationPage.GetHasNavigationBar(n.CurrentPage));
                        activity.HostActionBar.HomeAsUp = false;
                        activity.InvalidateOptionsMenu();
                    }
                    foreach (var page in Enumerable.Reverse(appeared).Where(p => !chain.Contains(p)).ToList()) page.SendDisappearing();
                    foreach (var page in chain.Where(p => !appeared.Contains(p)).ToList()) page.SendAppearing();
                    appeared = chain;
                } while (again);
            }
            finally { syncing = false; }
        }

        static Type Lookup(Dictionary<Type, Type> map, Type type)
        {
            for (; type != null; type = type.BaseType) if (map.TryGetValue(type, out var r)) return r;
            return null;
        }

        internal AView CellView(Cell cell)
        {
            if (!cells.TryGetValue(cell, out var entry))
            {
                var type = Lookup(Forms.CellRenderers, cell.GetType());
                if (type == null) return null;
                entry = ((CellRenderer)Activator.CreateInstance(type, true), null);
            }
            var view = entry.Renderer.GetCell(cell, entry.View, null, activity);
            cells[cell] = (entry.Renderer, view);
            return view;
        }

        internal static FormsPlatform Of(Page page) =>
            AndroidHost.Activities.OfType<FormsApplicationActivity>().Select(a => a.Platform).LastOrDefault(p => p != null && p.Owns(page));

        static AContext OwnerOf(Page page) =>
            (AContext)Of(page)?.activity ?? AndroidHost.CurrentActivity ?? Forms.Context;

        internal static void ShowAlert(Page page, AlertArguments args)
        {
            var builder = new global::Android.App.AlertDialog.Builder(OwnerOf(page)).SetTitle(args.Title).SetMessage(args.Message);
            if (args.Accept != null) builder.SetPositiveButton(args.Accept, (s, e) => args.SetResult(true));
            builder.SetNegativeButton(args.Cancel, (s, e) => args.SetResult(false)).OnCancel(() => args.SetResult(false)).Show();
        }

        internal static void ShowActionSheet(Page page, ActionSheetArguments args)
        {
            var items = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToArray();
            var builder = new global::Android.App.AlertDialog.Builder(OwnerOf(page)).SetTitle(args.Title)
                .SetItems(items, (s, e) => args.SetResult(items[e.Which]));
            if (args.Destruction != null) builder.SetPositiveButton(args.Destruction, (s, e) => args.SetResult(args.Destruction));
            if (args.Cancel != null) builder.SetNegativeButton(args.Cancel, (s, e) => args.SetResult(args.Cancel));
            builder.OnCancel(() => args.SetResult(args.Cancel)).Show();
        }

        // INavigation: modal pages go on the activity; a stack of pages needs a NavigationPage, as on Android.
        public IReadOnlyList<Page> ModalStack => modals.ToList();
        public IReadOnlyList<Page> NavigationStack => root == null ? new List<Page>() : new List<Page> { root };
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task<Page> PopModalAsync() => PopModalAsync(true);

        /// <summary>
        /// The animated flag is ignored and the returned task is complete before the page is even
        /// added, whereas on Android the push is awaited until the page is shown.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            Forms.OnMain(() =>
            {
                modals.Add(page);
                page.NavigationProxy.Inner = this;
                Sync();
            });
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = modals.LastOrDefault();
            Forms.OnMain(() =>
            {
                if (page == null || !modals.Remove(page)) return;
                if (page.NavigationProxy.Inner == this) page.NavigationProxy.Inner = null;
                Sync();
            });
            return Task.FromResult(page);
        }

        static Exception NoStack() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        public Task PushAsync(Page page) => throw NoStack();
        public Task PushAsync(Page page, bool animated) => throw NoStack();
        public Task<Page> PopAsync() => throw NoStack();
        public Task<Page> PopAsync(bool animated) => throw NoStack();
        public Task PopToRootAsync() => throw NoStack();
        public Task PopToRootAsync(bool animated) => throw NoStack();
        public void InsertPageBefore(Page page, Page before) => throw NoStack();
        public void RemovePage(Page page) => throw NoStack();
    }

    internal interface IHostRenderer
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        internal ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class FormsViewGroup : AViewGroup
    {
        internal FormsViewGroup(AContext context) : base(context) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IHostRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer() : base(Forms.Context) { }

        public virtual TElement Element { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        void IHostRenderer.SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer() { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer() { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, AView>
    {
        protected ViewRenderer() { }
    }

    // The native EditText follows the Entry's Text and Placeholder, and writes typed text back to the Entry.
    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : global::Android.Widget.EditText
    {
        protected EntryRendererBase() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null) e.OldElement.PropertyChanged -= ElementPropertyChanged;
            if (e.NewElement == null) return;
            if (Control == null)
            {
                SetNativeControl((TControl)(global::Android.Widget.EditText)new FormsEditText(Context));
                Control.TextChanged += (s, a) => { if (Element != null && Element.Text != Control.Text) Element.Text = Control.Text; };
            }
            Control.Text = e.NewElement.Text;
            Control.Hint = e.NewElement.Placeholder;
            e.NewElement.PropertyChanged += ElementPropertyChanged;
        }

        void ElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // After the first set-up, only Text changes reach the native control; Placeholder and
            // the other Entry properties that Android's EntryRenderer follows are not updated.
            if (e.PropertyName == Entry.TextProperty.PropertyName) Control.Text = Element.Text;
        }
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer() { }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        internal FormsEditText(AContext context) : base(context) { }
    }

    public class TableViewRenderer : ViewRenderer<TableView, global::Android.Widget.ListView>
    {
        public TableViewRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<TableView> e)
        {
            base.OnElementChanged(e);
            // No adapter is set here, so the table's sections and cells never appear in the list,
            // unlike Android's TableViewRenderer, which fills it with them.
            if (Control == null) SetNativeControl(new global::Android.Widget.ListView(Context));
        }
    }

    // A cell's native view: its text and detail as two TextViews.
    public class BaseCellView : global::Android.Widget.LinearLayout
    {
        internal BaseCellView(AContext context) : base(context)
        {
            AddView(new global::Android.Widget.TextView(context));
            AddView(new global::Android.Widget.TextView(context));
        }

        internal AView Texts(string text, string detail)
        {
            if (ChildList.Count > 1) { ((global::Android.Widget.TextView)ChildList[0]).Text = text; ((global::Android.Widget.TextView)ChildList[1]).Text = detail; }
            return this;
        }

        /// <summary>
        /// This method does nothing in this stub, unlike Android's cell view, which shows or hides
        /// its image.
        /// </summary>
        public void SetImageVisible(bool visible) { }
    }

    public class SwitchCellView : BaseCellView
    {
        internal SwitchCellView(AContext context) : base(context) { }
    }

    public class CellRenderer
    {
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context) => new BaseCellView(context);
        internal AView GetCell(Cell item, AView convertView, AViewGroup parent, AContext context) => GetCellCore(item, convertView, parent, context);
    }

    public class TextCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context) =>
            (convertView as BaseCellView ?? new BaseCellView(context)).Texts(((TextCell)item).Text, ((TextCell)item).Detail);
    }

    public class SwitchCellRenderer : CellRenderer
    {
        protected override AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context) =>
            (convertView as SwitchCellView ?? new SwitchCellView(context)).Texts(((SwitchCell)item).Text, null);
    }

    /// <summary>
    /// With no override, a ViewCell gets an empty two-text view rather than its own View content,
    /// as it would on Android.
    /// </summary>
    public class ViewCellRenderer : CellRenderer { }
}
