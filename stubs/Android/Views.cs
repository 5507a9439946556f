// Stand-in for Android: Android.Views (views, menus, action mode, the LayoutInflater that reads
// Resources/layout/*.axml and Resources/menu/*.xml), Android.Views.Animations, Android.Views.InputMethods,
// Android.Graphics, Android.Text of Mono.Android. Views only hold what the app sets; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views.Animations;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android view, menu, inflater, animation, input-method, graphics and text types.
    /// Views keep only the state the app sets on them. Layout and menu XML is read through Res into
    /// plain view trees and menu items, and fragment tags and container ids are handed to the
    /// activity's fragment manager. Drawing, measuring and the soft keyboard do nothing beyond what
    /// these members record.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags] public enum GravityFlags { Center = 17 }
    public enum FocusSearchDirection { }
    public enum Keycode { }
    public enum MeasureSpecMode { Exactly = 1073741824 }
    [Flags] public enum ShowAsAction { Always = 2 }
    [Flags] public enum SoftInput { StateAlwaysVisible = 5 }

    public interface IViewParent : IJavaObject { }

    public class KeyEvent : Java.Lang.Object
    {
        internal KeyEvent() { }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        internal ContextThemeWrapper() { }
    }

    public class View : Java.Lang.Object
    {
        internal int Id;
        internal Color? BackgroundColor;

        internal View(Context context) { Context = context; }

        public Context Context { get; internal set; }
        public IViewParent Parent { get; internal set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Animation Animation { get; set; }
        public IBinder WindowToken { get; } = new Android.OS.Binder();
        public Resources Resources => Context.Resources;

        public event EventHandler Click;
        internal bool HasClick => Click != null;
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        public T FindViewById<T>(int id) where T : View => Find(id) as T;
        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// This stub always returns true, unlike Android, where RequestFocus returns false when the
        /// view cannot take focus.
        /// </summary>
        public bool RequestFocus() => true;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;
        public virtual void BringToFront() => (Parent as ViewGroup)?.ToFront(this);
        protected virtual void OnDetachedFromWindow() { }
        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect) { }
        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }
        internal void DetachFromWindow() => OnDetachedFromWindow();

        public virtual void SetBackgroundColor(Color color) => BackgroundColor = color;
        /// <summary>
        /// This stub ignores padding, minimum height, X position, measuring and layout, while
        /// Android stores them and uses them when laying out views.
        /// </summary>
        public virtual void SetPadding(int left, int top, int right, int bottom) { }
        public void SetMinimumHeight(int minHeight) { }
        public void SetX(float x) { }
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public void Layout(int l, int t, int r, int b) { }
        public void RefreshDrawableState() { }
        public void ClearAnimation() => Animation = null;

        // The animation starts on the next turn of the main loop and ends on the one after.
        public void StartAnimation(Animation animation)
        {
            Animation = animation;
            Looper.Main.Post(() =>
            {
                if (Animation != animation) return;
                animation.Listener?.OnAnimationStart(animation);
                Looper.Main.Post(() => { if (Animation == animation) animation.Listener?.OnAnimationEnd(animation); });
            });
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3FFFFFFF) | (int)mode;
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        internal readonly List<View> ChildList = new List<View>();

        internal ViewGroup(Context context) : base(context) { }

        public int ChildCount => ChildList.Count;

        // As on Android, a view that still has a parent is refused (IllegalStateException there).
        public virtual void AddView(View child)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            ChildList.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveViewAt(int index)
        {
            ChildList[index].Parent = null;
            ChildList.RemoveAt(index);
        }

        public virtual void RemoveView(View child)
        {
            if (ChildList.Remove(child)) child.Parent = null;
        }

        internal void ToFront(View child)
        {
            if (ChildList.Remove(child)) ChildList.Add(child);
        }

        internal override View Find(int id) => base.Find(id) ?? ChildList.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            internal int Width;
            internal LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Height { get; set; }
        }
    }

    // A layout tag the stand-in has no class for (ScrollView, Space, ...): a plain container that keeps the tag.
    sealed class XmlViewGroup : ViewGroup
    {
        internal readonly string TagName;
        internal XmlViewGroup(Context context, string tag) : base(context) { TagName = tag; }
        public override string ToString() => TagName;
    }

    public abstract class Window : Java.Lang.Object
    {
        internal Window() { }
        public abstract void SetBackgroundDrawable(Drawable drawable);
        public abstract void SetContentView(View view, ViewGroup.LayoutParams @params);
        public virtual void SetLayout(int width, int height) { }
        public virtual void SetSoftInputMode(SoftInput mode) { }
    }

    sealed class HostWindow : Window
    {
        internal View Content;
        public override void SetBackgroundDrawable(Drawable drawable) { }
        public override void SetContentView(View view, ViewGroup.LayoutParams @params) => Content = view;
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, int titleRes);
        IMenuItem FindItem(int id);
        void Clear();
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        View ActionView { get; }
        IMenuItem SetTitle(int title);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetVisible(bool visible);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    sealed class HostMenu : Java.Lang.Object, IMenu
    {
        internal readonly Context Context;
        internal readonly List<HostMenuItem> Items = new List<HostMenuItem>();
        internal HostMenu(Context context) { Context = context; }

        public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(itemId, order, Res.String(titleRes));

        internal HostMenuItem Add(int itemId, int order, string title)
        {
            var item = new HostMenuItem(this, itemId, order, title);
            Items.Add(item);
            Items.Sort((a, b) => a.Order.CompareTo(b.Order));
            return item;
        }

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public void Clear() => Items.Clear();
    }

    sealed class HostMenuItem : Java.Lang.Object, IMenuItem
    {
        internal const int HomeId = 16908332;
        internal readonly HostMenu Menu;
        internal readonly int Order;
        internal string TitleText;
        internal bool Visible = true;

        internal HostMenuItem(HostMenu menu, int id, int order, string title) { Menu = menu; ItemId = id; Order = order; TitleText = title; }

        public int ItemId { get; }
        public View ActionView { get; internal set; }
        public IMenuItem SetTitle(int title) { TitleText = Res.String(title); return this; }
        /// <summary>
        /// This stub drops the icon and, below, the show-as-action flag, while Android keeps both
        /// on the item.
        /// </summary>
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) { }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        internal MenuInflater(Context context) { this.context = context; }

        // Resources/menu/<name>.xml: <item android:id android:title android:visible android:actionViewClass>, also inside <group>.
        public virtual void Inflate(int menuRes, IMenu menu)
        {
            var root = XDocument.Load(Res.File("menu", "Menu", menuRes)).Root;
            int order = 0;
            // This stub takes only items at top level or inside groups, so it leaves out the items
            // of a nested menu, which Android inflates as a submenu. It does not read
            // android:orderInCategory or icons either, so the order is the order in the file.
            foreach (var e in root.Descendants().Where(x => x.Name.LocalName == "item" && x.Ancestors().TakeWhile(a => a != root).All(a => a.Name.LocalName == "group")))
            {
                var title = Res.Attr(e, "title");
                var item = ((HostMenu)menu).Add(Res.Ref(Res.Attr(e, "id"), true), order++, Res.Text(title) ?? title);
                item.Visible = Res.Attr(e, "visible") != "false";
                var actionView = Res.Attr(e, "actionViewClass");
                if (actionView != null) item.ActionView = HostLayoutInflater.Create(LayoutInflater.ViewType(actionView), context, actionView);
            }
        }
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        internal ActionMode() { }
        public abstract IMenu Menu { get; }
        public abstract void Finish();
        public string Title { get; set; }

        public interface ICallback : IJavaObject
        {
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            void OnDestroyActionMode(ActionMode mode);
        }
    }

    sealed class HostActionMode : ActionMode
    {
        readonly Activity activity;
        readonly ICallback callback;
        readonly HostMenu menu;
        bool finished;

        internal HostActionMode(Activity activity, ICallback callback) { this.activity = activity; this.callback = callback; menu = new HostMenu(activity); }

        public override IMenu Menu => menu;

        public override void Finish()
        {
            if (finished) return;
            finished = true;
            if (activity.CurrentActionMode == this) activity.CurrentActionMode = null;
            callback.OnDestroyActionMode(this);
        }

        internal void Click(IMenuItem item) => callback.OnActionItemClicked(this, item);
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        internal readonly Context Context;
        internal LayoutInflater(Context context) { Context = context; }

        public static LayoutInflater From(Context context) => new HostLayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(XDocument.Load(Res.File("layout", "Layout", resource)).Root, root);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        View Create(XElement e, ViewGroup parent)
        {
            var tag = e.Name.LocalName;
            // Unlike Android, attributes on the include tag, such as android:id or the layout
            // sizes, do not override the included root here.
            if (tag == "include") return Create(XDocument.Load(Res.File("layout", "Layout", Res.Ref(Res.Attr(e, "layout")))).Root, parent);
            if (tag == "fragment")
            {
                var name = (string)e.Attribute("class") ?? Res.Attr(e, "name");
                var fragment = (Fragment)Activator.CreateInstance(FindType(name) ?? throw new TypeLoadException("fragment class " + name + " not found"));
                var activity = Context as Activity ?? throw new InvalidOperationException("<fragment> needs an Activity to inflate in");
                return ((HostFragmentManager)activity.FragmentManager).FromLayout(fragment, Res.Ref(Res.Attr(e, "id"), true), parent);
            }
            var view = HostLayoutInflater.Create(ViewType(tag), Context, tag);
            foreach (var a in e.Attributes()) Apply(view, a.Name.LocalName, a.Value);
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(Res.Attr(e, "layout_width")), Size(Res.Attr(e, "layout_height")));
            if (view is ViewGroup group)
            {
                if (group.Id != 0 && Context is Activity owner) ((HostFragmentManager)owner.FragmentManager).Containers[group.Id] = group;
                foreach (var child in e.Elements())
                {
                    var v = Create(child, group);
                    if (v != null) group.AddView(v);
                }
            }
            return view;
        }

        /// <summary>
        /// This stub applies only id, text, hint, visibility, enabled and src, while Android's
        /// inflater applies every attribute the view class supports.
        /// </summary>
        static void Apply(View view, string name, string value)
        {
            switch (name)
            {
                case "id": view.Id = Res.Ref(value, true); break;
                case "text": if (view is Android.Widget.TextView t) t.Text = Res.Text(value) ?? value; break;
                case "hint": if (view is Android.Widget.TextView h) h.Hint = Res.Text(value) ?? value; break;
                case "visibility": view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible; break;
                case "enabled": view.Enabled = value != "false"; break;
                case "src": if (view is Android.Widget.ImageView i) i.ImageResource = Res.Ref(value); break;
            }
        }

        /// <summary>
        /// This stub drops units instead of converting them by screen density as Android does:
        /// "16dp" gives 16, while "wrap_content" or an unreadable value gives WrapContent.
        /// </summary>
        static int Size(string value) =>
            value == "match_parent" || value == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
            : int.TryParse(new string((value ?? "").TakeWhile(char.IsDigit).ToArray()), out int n) ? n : ViewGroup.LayoutParams.WrapContent;

        static Dictionary<string, Type> known;

        // A tag names a stand-in view class (LinearLayout, TextView, ...), or a class by its full name.
        internal static Type ViewType(string tag)
        {
            known ??= typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && t.IsPublic && !t.IsAbstract && !t.IsGenericType)
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
            if (tag.Contains('.'))
            {
                var type = FindType(tag);
                if (type != null) return type;
                tag = tag.Substring(tag.LastIndexOf('.') + 1);
            }
            return known.TryGetValue(tag, out var t) ? t : null;
        }

        internal static Type FindType(string name) =>
            new[] { AndroidHost.App, typeof(View).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null)
                .Select(a => a.GetType(name, false, true)).FirstOrDefault(t => t != null);
    }

    sealed class HostLayoutInflater : LayoutInflater
    {
        internal HostLayoutInflater(Context context) : base(context) { }

        internal static View Create(Type type, Context context, string tag) =>
            type == null ? new XmlViewGroup(context, tag)
            : (View)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context }, null);
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        internal IAnimationListener Listener;
        internal Animation() { }
        public void SetAnimationListener(IAnimationListener listener) => Listener = listener;

        public interface IAnimationListener : IJavaObject
        {
            void OnAnimationStart(Animation animation);
            void OnAnimationEnd(Animation animation);
            void OnAnimationRepeat(Animation animation);
        }
    }

    sealed class HostAnimation : Animation { }

    public class AnimationUtils : Java.Lang.Object
    {
        /// <summary>
        /// This stub ignores the id and reads no resource, so any id gives an animation, unlike
        /// Android, which throws Resources.NotFoundException for an id that does not exist.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) => new HostAnimation();
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum ShowFlags { Forced = 2 }
    [Flags] public enum HideSoftInputFlags { }

    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        internal readonly int R, G, B, A;
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        Color(int r, int g, int b, int a) { R = r; G = g; B = b; A = a; }
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color White => new Color(255, 255, 255);
    }

    public sealed class Rect : Java.Lang.Object
    {
        internal Rect() { }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal string Path;
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// This stub only checks that the file exists, so a file that is not an image still gives a
        /// Bitmap, where Android returns null when decoding fails. The overload with Options
        /// ignores its options.
        /// </summary>
        public static Bitmap DecodeFile(string pathName) => System.IO.File.Exists(pathName) ? new Bitmap { Path = pathName } : null;
        public static Bitmap DecodeFile(string pathName, Options opts) => DecodeFile(pathName);

        public class Options : Java.Lang.Object
        {
            public Options() { }
            public bool InScaled { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        internal Drawable() { }
    }

    public class BitmapDrawable : Drawable
    {
        internal BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        /// <summary>
        /// This stub drops the color, while Android's ColorDrawable keeps it and draws it.
        /// </summary>
        public ColorDrawable(Color color) { }
    }
}

namespace Android.Text
{
    public enum SpanTypes { Paragraph = 51 }

    public class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs() { }
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly string text;
        public SpannableString(string source) { text = source ?? ""; }
        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public Java.Lang.ICharSequence SubSequenceFormatted(int start, int end) => new SpannableString(text.Substring(start, end - start));
        /// <summary>
        /// This stub stores no spans, unlike Android, so the text carries no underline or other
        /// style.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }
        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => text;
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : IJavaObject { }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        protected PasswordTransformationMethod() { }
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();

        public virtual Java.Lang.ICharSequence GetTransformationFormatted(Java.Lang.ICharSequence source, Android.Views.View view) =>
            new SpannableString(new string('\u2022', source.Length()));
    }
}

namespace Android.Text.Style
{
    public class UnderlineSpan : Java.Lang.Object
    {
        public UnderlineSpan() { }
    }
}
