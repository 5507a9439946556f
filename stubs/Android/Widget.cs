// Stand-in for Android: Android.Widget of Mono.Android and the StickyListHeaders binding
// (com.refractored.components.stickylistheaders). Lists build their rows from the adapter when the host
// asks for them (AndroidHost.Rows), reusing the previous row at each position as convertView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ChoiceMode { Multiple = 2 }
    public enum LayoutRules { CenterInParent = 13 }
    public enum ToastLength { Short = 0, Long = 1 }

    public interface IListAdapter : IJavaObject
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public BaseAdapter() { }
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// Does nothing in this stub; on Android it notifies the adapter's registered observers so
        /// attached lists redraw. Lists here rebuild their rows from the adapter whenever the host
        /// asks for them.
        /// </summary>
        public virtual void NotifyDataSetChanged() { }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => text;
            set
            {
                if (text == (value ?? "")) return;
                text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public float TextSize { get; set; }
        public GravityFlags Gravity { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public void SetText(int resid) => Text = Res.String(resid);
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        /// <summary>
        /// The color is dropped in this stub; Android's TextView applies it to the text.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetSelectAllOnFocus(bool selectAllOnFocus) { }

        public enum BufferType { Spannable = 1 }
    }

    public class EditText : TextView
    {
        internal EditText(Context context) : base(context) { }
        /// <summary>
        /// Does nothing in this stub; Android's EditText moves the selection to the range and
        /// throws IndexOutOfBoundsException when the range lies outside the text.
        /// </summary>
        public void SetSelection(int start, int stop) { }
    }

    public class Button : TextView
    {
        internal Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        internal int ImageResource;
        internal Bitmap Bitmap;

        internal ImageView(Context context) : base(context) { }

        /// <summary>
        /// Only a bitmap set with SetImageBitmap gives a drawable here, a new BitmapDrawable on
        /// each read; on Android an image set with SetImageResource gives its drawable too.
        /// </summary>
        public Android.Graphics.Drawables.Drawable Drawable => Bitmap == null ? null : new Android.Graphics.Drawables.BitmapDrawable(Bitmap);
        public virtual void SetImageBitmap(Bitmap bm) { Bitmap = bm; ImageResource = 0; }
        public virtual void SetImageResource(int resId) { ImageResource = resId; Bitmap = null; }
    }

    public class ImageButton : ImageView
    {
        internal ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
    }

    public class LinearLayout : ViewGroup
    {
        internal LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        internal FrameLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            /// <summary>
            /// The rule is dropped in this stub; on Android it positions the child within its
            /// RelativeLayout.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        internal AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            internal ItemClickEventArgs(View view, int position, long id) { View = view; Position = position; Id = id; }
            public View View { get; }
            internal int Position { get; }
            internal long Id { get; }
        }

        internal static List<View> Build(IListAdapter adapter, List<View> old, ViewGroup parent)
        {
            var rows = new List<View>();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                var row = adapter.GetView(i, i < old.Count ? old[i] : null, parent);
                if (row != null) row.Parent = parent;
                rows.Add(row);
            }
            return rows;
        }
    }

    public abstract class AbsListView : AdapterView
    {
        internal AbsListView(Context context) : base(context) { }
    }

    public class ListView : AbsListView, IRowSource
    {
        List<View> rows = new List<View>();
        internal ListFragment Owner;

        internal ListView(Context context) : base(context) { }

        IListAdapter adapter;
        // A new adapter starts with no recycled rows, as on Android.
        public IListAdapter Adapter { get => adapter; set { adapter = value; rows = new List<View>(); } }
        public int DividerHeight { get; set; }

        IReadOnlyList<View> IRowSource.Rows() { rows = Build(Adapter, rows, this); return rows; }

        bool IRowSource.Tap(int position)
        {
            var list = ((IRowSource)this).Rows();
            if (position < 0 || position >= list.Count) return false;
            Owner?.OnListItemClick(this, list[position], position, Adapter.GetItemId(position));
            return true;
        }
    }

    public class SearchView : LinearLayout
    {
        IOnCloseListener close;
        IOnQueryTextListener query;
        View.IOnClickListener searchClick;
        internal string Query = "", QueryHint;
        internal bool Expanded;

        internal SearchView(Context context) : base(context) { }

        public void SetOnCloseListener(IOnCloseListener listener) => close = listener;
        public void SetOnQueryTextListener(IOnQueryTextListener listener) => query = listener;
        public void SetOnSearchClickListener(View.IOnClickListener listener) => searchClick = listener;
        public void SetQueryHint(string hint) => QueryHint = hint;

        // A tap opens the search field (search click), a second tap closes it (close listener).
        internal void Toggle()
        {
            Expanded = !Expanded;
            if (Expanded) searchClick?.OnClick(this);
            else { Query = ""; close?.OnClose(); }
        }

        internal void Submit(string text)
        {
            if (!Expanded) Toggle();
            Query = text;
            query?.OnQueryTextChange(text);
            query?.OnQueryTextSubmit(text);
        }

        public interface IOnCloseListener : IJavaObject
        {
            bool OnClose();
        }

        public interface IOnQueryTextListener : IJavaObject
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }
    }

    public class PopupMenu : Java.Lang.Object
    {
        readonly Context context;
        readonly HostMenu menu;

        /// <summary>
        /// The anchor is ignored in this stub; on Android the popup is shown next to it.
        /// </summary>
        public PopupMenu(Context context, View anchor) { this.context = context; menu = new HostMenu(context); }

        public IMenu Menu => menu;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public void Inflate(int menuRes) => new MenuInflater(context).Inflate(menuRes, menu);

        public void Show()
        {
            var activity = (context as Activity) ?? AndroidHost.Top;
            if (activity != null) activity.ShownPopup = this;
        }

        internal void Click(IMenuItem item)
        {
            var activity = (context as Activity) ?? AndroidHost.Top;
            if (activity?.ShownPopup == this) activity.ShownPopup = null;
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            internal MenuItemClickEventArgs(IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
        }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        /// <summary>
        /// The duration is ignored and Show only records the text as a host event; Android shows
        /// the message on screen for the short or long period.
        /// </summary>
        public virtual void Show() => AndroidHost.Event("Toast: " + text);
    }
}

namespace com.refractored.components.stickylistheaders
{
    using Android.Widget;

    public interface IStickyListHeadersAdapter : IListAdapter
    {
        View GetHeaderView(int position, View convertView, ViewGroup parent);
        long GetHeaderId(int position);
    }

    public class StickyListHeadersListView : FrameLayout, IRowSource
    {
        List<View> rows = new List<View>();
        readonly Dictionary<long, View> headers = new Dictionary<long, View>();

        internal StickyListHeadersListView(Context context) : base(context) { }

        IStickyListHeadersAdapter adapter;
        // A new adapter starts with no recycled rows or headers, as on Android.
        public IStickyListHeadersAdapter Adapter { get => adapter; set { adapter = value; rows = new List<View>(); headers.Clear(); } }
        public ChoiceMode ChoiceMode { get; set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        IReadOnlyList<View> IRowSource.Rows() { rows = AdapterView.Build(Adapter, rows, this); return rows; }

        // The section header shown above the row at position, or null when the row continues a section.
        internal View HeaderAt(int position)
        {
            if (Adapter == null || position < 0 || position >= Adapter.Count) return null;
            long id = Adapter.GetHeaderId(position);
            if (position > 0 && Adapter.GetHeaderId(position - 1) == id) return null;
            headers.TryGetValue(id, out var old);
            return headers[id] = Adapter.GetHeaderView(position, old, this);
        }

        bool IRowSource.Tap(int position)
        {
            var list = ((IRowSource)this).Rows();
            if (position < 0 || position >= list.Count) return false;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(list[position], position, Adapter.GetItemId(position)));
            return true;
        }
    }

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
