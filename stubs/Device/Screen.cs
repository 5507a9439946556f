// Stand-in for the device (plays the phone): what the phone's screen shows, read from the Android stand-in
// and the Forms pages, as lines of text, and the things on it that a finger or the keyboard can reach.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Runtime;
using AW = Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using FView = Xamarin.Forms.View;

namespace Device
{
    /// <summary>One line of the screen and what it answers to (visible texts, id names).</summary>
    sealed class Item
    {
        /// <summary>
        /// Null for items without a line of their own (menu items, dialog buttons, icons in rows);
        /// ToString skips them, but they can still be found and used.
        /// </summary>
        public string Line;
        /// <summary>
        /// Each level indents the line by two spaces in ToString.
        /// </summary>
        public int Indent;
        public int Layer;   // 0 page and action bar, 1 popup menu or action mode, 2 dialog
        /// <summary>
        /// Set for action bar, popup and action mode items; the menu command looks only at these,
        /// and Reachable lists them after page items.
        /// </summary>
        public bool IsMenu;
        /// <summary>
        /// The names Find matches against, exactly, as a prefix or as a substring.
        /// </summary>
        public readonly List<string> Keys = new List<string>();
        /// <summary>
        /// Null when the item takes no such input; Reachable keeps only items whose requested
        /// action is set.
        /// </summary>
        public Action Tap, Toggle;
        public Action<string> Type;

        /// <summary>
        /// Adds each name trimmed, skipping null, blank and already present names, and returns the
        /// item so calls can chain.
        /// </summary>
        public Item Key(params string[] keys)
        {
            foreach (var k in keys) if (!string.IsNullOrWhiteSpace(k) && !Keys.Contains(k.Trim())) Keys.Add(k.Trim());
            return this;
        }
    }

    /// <summary>
    /// Built fresh by each Read; indent and layer act as a cursor that every Add stamps onto its
    /// item, so the order of Read's steps decides nesting and layers.
    /// </summary>
    sealed class Screen
    {
        public readonly List<Item> Items = new List<Item>();
        int indent, layer;

        Item Add(string line, params string[] keys)
        {
            var item = new Item { Line = line, Indent = indent, Layer = layer }.Key(keys);
            Items.Add(item);
            return item;
        }

        /// <summary>
        /// Only items with a line are printed, one per line, indented by their level.
        /// </summary>
        public override string ToString() =>
            string.Join("\n", Items.Where(i => i.Line != null).Select(i => new string(' ', 2 * i.Indent) + i.Line));

        // ---- the whole screen: action bar, page (Forms or native), popup menu, action mode, dialogs, notifications ----

        public static Screen Read()
        {
            // Sections are added in the order the screen stacks them, and Items keeps that order
            // for numbering fields and #n.
            var s = new Screen();
            var top = AndroidHost.CurrentActivity;
            // With no activity, or with the app in the background, the screen is a single line
            // with no actions.
            if (top == null) { s.Add("(home screen: the app is not open; 'open' starts it)"); return s; }
            if (AndroidHost.InBackground) { s.Add("(home screen: SecureDrive is in the background; 'open' brings it back)"); return s; }
            // An activity that stands for another app covers SecureDrive entirely; only its
            // description and a back hint are shown.
            if (AndroidHost.ForeignIntent(top) is Android.Content.Intent other)
            {
                s.Add("== another app: " + AndroidHost.Describe(other));
                s.Add("(back returns to SecureDrive)");
                return s;
            }
            var bar = top.ActionBar;
            var hidden = AndroidHost.ActionBarHidden(top);
            // The head names the activity class and, when the bar shows, its title and any
            // subtitle after " - "; a hidden bar leaves only the class name.
            var head = "== " + top.GetType().Name + (hidden ? "" : ": " + bar.Title + (string.IsNullOrEmpty(bar.Subtitle) ? "" : " - " + bar.Subtitle));
            // With an up button the line starts "<- " and answers to "<-"; Substring(3) drops the
            // "== " of the head.
            if (!hidden && AndroidHost.ActionBarUp(top)) s.Add("<- " + head.Substring(3), "<-").Tap = AndroidHost.TapUp; else s.Add(head);
            // The options menu is read only while the action bar shows.
            if (!hidden) s.Menu(AndroidHost.OptionsMenu(), "menu");
            // A Forms page takes precedence over the activity's content view.
            var page = AndroidHost.TopPage(top);
            if (page != null) s.Page(page);
            else if (AndroidHost.ContentView(top) is AView content) s.Native(content);
            // Popup menu items sit on layer 1, so while it is open the page and action bar cannot
            // be reached.
            if (AndroidHost.PopupMenu is AW.PopupMenu popup) { s.layer = 1; s.Menu(AndroidHost.Items(popup.Menu), "popup menu"); }
            // Action mode items are put on layer 0, level with the page.
            if (AndroidHost.ActionMode is Android.Views.ActionMode mode) { s.layer = 0; s.Menu(AndroidHost.Items(mode.Menu), "action mode" + (string.IsNullOrEmpty(mode.Title) ? "" : " \"" + mode.Title + "\"")); }
            // Dialogs go on layer 2, above everything, in the host's order.
            s.layer = 2;
            foreach (var dialog in AndroidHost.Dialogs) s.Dialog(dialog);
            // Reset so notifications sit on layer 0; they get no actions and are only lines.
            s.layer = 0;
            foreach (var n in AndroidHost.Notifications) s.Add("notification " + n.Key + ": " + AndroidHost.Describe(n.Value));
            return s;
        }

        /// <summary>
        /// A summary line lists all titles; each item is then added without a line of its own,
        /// answering to its title.
        /// </summary>
        void Menu(IReadOnlyList<Android.Views.IMenuItem> items, string name)
        {
            if (items.Count == 0) return;
            Add(name + ": " + string.Join(" | ", items.Select(AndroidHost.Title)));
            foreach (var item in items)
            {
                var i = Add(null, AndroidHost.Title(item));
                i.IsMenu = true;
                i.Tap = () => AndroidHost.TapMenuItem(item);
                // When the host gives no text for the search view, the menu item itself takes
                // typing; otherwise a separate "search: [...]" line does, answering to the same
                // title but not marked as menu.
                if (item.ActionView is AW.SearchView search)
                {
                    var line = AndroidHost.Text(search);
                    if (line != null) Add("search: [" + line + "]", AndroidHost.Title(item)).Type = t => AndroidHost.Type(search, t);
                    else i.Type = t => AndroidHost.Type(search, t);
                }
            }
        }

        /// <summary>
        /// A title line, then indented message, custom view, list items and buttons.
        /// </summary>
        void Dialog(Android.App.Dialog dialog)
        {
            var title = AndroidHost.DialogTitle(dialog);
            Add("+-- dialog" + (string.IsNullOrEmpty(title) ? "" : ": " + title));
            indent++;
            var message = AndroidHost.DialogMessage(dialog);
            if (!string.IsNullOrEmpty(message)) Add(message);
            if (AndroidHost.DialogView(dialog) is AView view) Native(view);
            var items = AndroidHost.DialogItems(dialog);
            for (int n = 0; n < items.Count; n++)
            {
                // Copied so each tap keeps its own index; the for loop's variable is shared by all
                // the lambdas.
                int index = n;
                Add("> " + items[n], items[n]).Tap = () => AndroidHost.TapDialogItem(dialog, index);
            }
            var buttons = AndroidHost.DialogButtons(dialog);
            // Buttons print together on one line, "(Cancel) (OK)", and are then added one by one
            // without lines so each can be tapped by name.
            if (buttons.Count > 0) Add(string.Join(" ", buttons.Select(b => "(" + b + ")")));
            foreach (var b in buttons) Add(null, b).Tap = () => AndroidHost.TapDialogButton(dialog, b);
            indent--;
        }

        // ---- Forms pages ----

        void Page(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null && container.CurrentPage != page) page = container.CurrentPage;
            // The loop above descends through container pages, such as a navigation stack, to the
            // page actually shown.
            Add("-- " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
            // A page with a native renderer view has that view read, then its Forms content.
            if (AndroidHost.Renderer(page) is AView renderer) Native(renderer);
            if (page is ContentPage cp && cp.Content != null) Forms(cp.Content);
        }

        void Forms(Element e)
        {
            // An invisible element is skipped with all it contains.
            if (e is VisualElement ve && !ve.IsVisible) return;
            switch (e)
            {
                // An entry is masked when it is a password in Forms or when its native control
                // uses a password transformation.
                case Entry entry: Field(entry, entry.Placeholder, entry.Text, Masked(entry)); return;
                case Editor editor: Field(editor, editor.Placeholder, editor.Text, false); return;
                // The date shows in the picker's own Format, which is also tried first when typing
                // into it.
                case DatePicker date: Field(date, "date", date.Date.ToString(date.Format, CultureInfo.CurrentCulture), false); return;
                case TimePicker time: Field(time, "time", time.Time.ToString(@"hh\:mm"), false); return;
                case Button button:
                    // A disabled button is still listed, marked "(disabled)", and tapping it
                    // raises a DeviceError so the person sees why nothing happened; an enabled tap
                    // raises Clicked.
                    Add("(" + button.Text + ")" + (button.IsEnabled ? "" : " (disabled)"), button.Text).Tap = () =>
                    {
                        if (!button.IsEnabled) throw new DeviceError("the button is disabled");
                        ((IButtonController)button).SendClicked();
                    };
                    return;
                case Label label:
                    // Plain text first, else the formatted text's string.
                    var text = label.Text ?? label.FormattedText?.ToString();
                    // Empty labels are not shown; a shown label answers to its text and becomes
                    // tappable if a tap recognizer is found above it.
                    if (!string.IsNullOrEmpty(text)) Touchable(Add(text, text), label);
                    return;
                case Image image:
                    // Images are listed only when a tap reaches them; only file images carry a
                    // name to answer to.
                    if (TapTarget(image) != null) Touchable(Add("[image " + (image.Source as FileImageSource)?.File + "]", (image.Source as FileImageSource)?.File), image);
                    return;
                case Switch sw: SwitchLine(sw, null); return;
                // An activity indicator shows only while running.
                case ActivityIndicator ai: if (ai.IsRunning) Add("(busy...)"); return;
                case ListView list: List(list); return;
                case TableView table: Table(table); return;
            }
            // Any other view that is not a layout and has a native renderer is read from its
            // native views; layouts are walked through their children below.
            if (e is FView v && !(e is Layout) && AndroidHost.Renderer(v) is AView native) { Native(native); return; }
            var children = ((IElementController)e).LogicalChildren.ToList();
            // A switch and the label beside it read as one line.
            var sws = children.OfType<Switch>().Where(s => s.IsVisible).ToList();
            // A switch and a label pair up only when the children hold exactly one visible switch
            // and one visible label: a Label "Wi-Fi" beside a Switch reads "[x] Wi-Fi"; with two
            // labels each is read alone, and the switch gets no name to answer to.
            var labels = children.OfType<Label>().Where(l => l.IsVisible).ToList();
            foreach (var child in children)
            {
                // The label is skipped because its text is already on the switch's line.
                if (child is Switch sw && sws.Count == 1 && labels.Count == 1) SwitchLine(sw, labels[0].Text);
                else if (child is Label && sws.Count == 1 && labels.Count == 1) continue;
                else Forms(child);
            }
        }

        static bool Masked(Entry entry) =>
            entry.IsPassword || (AndroidHost.Renderer(entry) as EntryRenderer)?.Control?.TransformationMethod is Android.Text.Method.PasswordTransformationMethod;

        /// <summary>
        /// Named by its placeholder, or "field" without one; a masked field shows one star per
        /// character, so "secret" shows as "******".
        /// </summary>
        void Field(FView view, string name, string text, bool masked)
        {
            var shown = masked ? new string('*', (text ?? "").Length) : text;
            var item = Add((string.IsNullOrEmpty(name) ? "field" : name) + ": [" + shown + "]" + (view.IsEnabled ? "" : " (disabled)"), string.IsNullOrEmpty(name) ? "field" : name);
            item.Type = t =>
            {
                if (!view.IsEnabled) throw new DeviceError("the field is disabled");
                // The picker's Format is tried first, then general parsing in the current culture.
                if (view is DatePicker dp) { dp.Date = DateTime.TryParseExact(t, dp.Format, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d) ? d : DateTime.Parse(t, CultureInfo.CurrentCulture); return; }
                // Times parse in the invariant culture, for example "14:30".
                if (view is TimePicker tp) { tp.Time = TimeSpan.Parse(t, CultureInfo.InvariantCulture); return; }
                // Typed on the native field when the entry has one (its renderer writes it back), else on the entry.
                if (view is Entry en && (AndroidHost.Renderer(en) as EntryRenderer)?.Control is AW.EditText native) AndroidHost.Type(native, t);
                else if (view is InputView input) input.Text = t;
            };
            // A tap only gives the field focus.
            item.Tap = () => view.Focus();
        }

        void SwitchLine(Switch sw, string label)
        {
            // "[x]" marks a switch that is on; the label, when given, is its only name.
            var item = Add("[" + (sw.IsToggled ? "x" : " ") + "] " + label + (sw.IsEnabled ? "" : " (disabled)"), label);
            // Tap and toggle do the same thing, flipping the switch.
            item.Toggle = item.Tap = () =>
            {
                if (!sw.IsEnabled) throw new DeviceError("the switch is disabled");
                sw.IsToggled = !sw.IsToggled;
            };
        }

        // A touch on a label or image goes to the nearest tap recognizer from it up to its page or cell.
        static TapGestureRecognizer TapTarget(Element e, out FView owner)
        {
            // Walks upward from the element itself and stops at a page or cell, which are not
            // searched; the nearest view carrying a tap recognizer wins.
            for (; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
                if (e is FView v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer t) { owner = v; return t; }
            owner = null;
            return null;
        }

        static TapGestureRecognizer TapTarget(Element e) => TapTarget(e, out _);

        /// <summary>
        /// Braces mark a line as tappable; the tap is sent from the view that carries the
        /// recognizer, which may be an ancestor of the label or image.
        /// </summary>
        static void Touchable(Item item, Element e)
        {
            var tap = TapTarget(e, out var owner);
            if (tap == null) return;
            item.Line = "{" + item.Line + "}";
            item.Tap = () => tap.SendTapped(owner);
        }

        void List(ListView list)
        {
            // Grouped lists are not used by the app: rows are read as one flat list.
            var templated = list.TemplatedItems;
            // ii is copied so each row taps its own index; the rows come from the templated items,
            // not the raw source.
            for (int i = 0; i < templated.Count; i++) { int ii = i; Cell(templated[i], () => list.NotifyRowTapped(ii, null)); }
        }

        void Table(TableView table)
        {
            foreach (var section in table.Root)
            {
                // Section titles are plain lines and cannot be tapped.
                if (!string.IsNullOrEmpty(section.Title)) Add("-- " + section.Title + " --");
                // A tap selects the cell through the table's model.
                foreach (var cell in section) { var c = cell; Cell(c, () => ((ITableViewController)table).Model.RowSelected(c)); }
            }
        }

        void Cell(Cell cell, Action tap)
        {
            // A cell whose native view is not visible is left out; a cell with no native view is
            // still read from Forms.
            var native = AndroidHost.CellView(cell);
            if (native != null && native.Visibility != Android.Views.ViewStates.Visible) return;
            switch (cell)
            {
                case SwitchCell sc:
                    // A disabled switch cell is listed but refuses to flip.
                    var s = Add("[" + (sc.On ? "x" : " ") + "] " + sc.Text + (sc.IsEnabled ? "" : " (disabled)"), sc.Text);
                    s.Toggle = s.Tap = () => { if (!sc.IsEnabled) throw new DeviceError("the switch is disabled"); sc.On = !sc.On; };
                    return;
                case TextCell tc:
                    // A disabled text cell gets no tap action, so Row makes tapping it an error.
                    Row(tc.IsEnabled ? tap : null, tc.Text, tc.Detail);
                    return;
                case EntryCell ec:
                    // Answers to its label and placeholder; typing sets the text directly, without
                    // an enabled check.
                    var f = Add(ec.Label + ": [" + ec.Text + "]", ec.Label, ec.Placeholder);
                    f.Type = t => ec.Text = t;
                    return;
                case ViewCell vc:
                    // With a native view the row's texts and inner clickables come from the native
                    // tree.
                    if (native != null) { Clickables(Row(tap, NativeTexts(native).ToArray()), native, NativeTexts(native).FirstOrDefault()); return; }
                    // Otherwise the row reads the Forms labels, and its buttons, entries, switches
                    // and editors follow, indented, so each can be used on its own.
                    var texts = vc.View == null ? new List<string>() : FormsTexts(vc.View).ToList();
                    Row(tap, texts.ToArray());
                    indent++;
                    foreach (var child in vc.View?.Descendants().Where(d => d is Button || d is Entry || d is Switch || d is Editor) ?? Enumerable.Empty<Element>()) Forms(child);
                    indent--;
                    return;
            }
        }

        /// <summary>
        /// Prints "&gt; a | b" and answers to each text and to the joined line: "Report.pdf" and "2
        /// MB" give the keys "Report.pdf", "2 MB" and "Report.pdf | 2 MB".
        /// </summary>
        Item Row(Action tap, params string[] texts)
        {
            var shown = texts.Where(t => !string.IsNullOrEmpty(t)).ToArray();
            var item = Add("> " + string.Join(" | ", shown), shown);
            item.Key(string.Join(" | ", shown));
            // Without a tap action the row still gets one that raises a DeviceError.
            item.Tap = tap ?? (() => throw new DeviceError("the row is disabled"));
            return item;
        }

        /// <summary>
        /// Visible label texts of the element and its descendants, depth first.
        /// </summary>
        static IEnumerable<string> FormsTexts(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            if (e is Label l && !string.IsNullOrEmpty(l.Text ?? l.FormattedText?.ToString())) yield return l.Text ?? l.FormattedText.ToString();
            foreach (var c in ((IElementController)e).LogicalChildren) foreach (var t in FormsTexts(c)) yield return t;
        }

        // ---- native views ----

        static bool Shown(AView v) => v.Visibility == Android.Views.ViewStates.Visible;

        void Native(AView v)
        {
            // An invisible view is skipped with all it contains.
            if (!Shown(v)) return;
            var id = AndroidHost.IdName(v);
            switch (v)
            {
                case AW.SearchView search:
                    // Answers to its id and to "search"; the query shows only when the host gives
                    // text for it.
                    Add("search" + (AndroidHost.Text(search) is string q ? ": [" + q + "]" : ""), id, "search").Type = t => AndroidHost.Type(search, t);
                    return;
                case AW.EditText edit:
                    var masked = edit.TransformationMethod is Android.Text.Method.PasswordTransformationMethod;
                    // Named by its hint, else its id, else "field"; it answers to hint and id.
                    var f = Add((edit.Hint ?? id ?? "field") + ": [" + (masked ? new string('*', edit.Text.Length) : edit.Text) + "]" + (edit.Enabled ? "" : " (disabled)"), edit.Hint, id);
                    f.Type = t => { if (!edit.Enabled) throw new DeviceError("the field is disabled"); AndroidHost.Type(edit, t); };
                    return;
                case AW.Button button:
                    // Labelled by its text, or by its id when it has none.
                    Add("(" + (string.IsNullOrEmpty(button.Text) ? id : button.Text) + ")" + (button.Enabled ? "" : " (disabled)"), button.Text, id).Tap = () => TapNative(button);
                    return;
                case AW.TextView text:
                    if (string.IsNullOrEmpty(text.Text)) return;
                    // Braces and a tap action only when the host reports the text as clickable.
                    var t1 = Add(AndroidHost.Clickable(text) ? "{" + text.Text + "}" : text.Text, text.Text, id);
                    if (AndroidHost.Clickable(text)) t1.Tap = () => TapNative(text);
                    return;
                case AW.ImageView image:
                    // A clickable image shows as "[id=image]" and can be tapped; a named image
                    // that is not clickable shows as "<id=image>" with nothing to answer to; an
                    // unnamed one is left out.
                    if (AndroidHost.Clickable(image)) Add("[" + (id == null ? AndroidHost.ImageName(image) : id + "=" + AndroidHost.ImageName(image)) + "]", id, AndroidHost.ImageName(image)).Tap = () => TapNative(image);
                    else if (AndroidHost.ImageName(image) != null) Add("<" + (id == null ? "" : id + "=") + AndroidHost.ImageName(image) + ">");
                    return;
                // A visible progress bar always reads as busy.
                case AW.ProgressBar _:
                    Add("(busy...)");
                    return;
            }
            var rows = AndroidHost.Rows(v);
            // A list with no rows ends here too, so its other child views are not read.
            if (rows.Count > 0 || v is AW.ListView || v is com.refractored.components.stickylistheaders.StickyListHeadersListView)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    // Any section header the host gives for this position is printed before the
                    // row.
                    if (AndroidHost.Header(v, i) is AView header) Add("-- " + string.Join(" ", NativeTexts(header)) + " --");
                    int position = i;
                    var texts = NativeTexts(rows[i]).ToArray();
                    // position is copied for the closure; a row that does not take the tap becomes
                    // an error.
                    var row = Row(() => { if (!AndroidHost.TapRow(v, position)) throw new DeviceError("the row did not take the tap"); }, texts);
                    Clickables(row, rows[i], texts.FirstOrDefault());
                }
                return;
            }
            // A clickable container becomes one item, answering to its id and every text inside
            // it, with a tap on the container; its inner clickables are added after it.
            if (AndroidHost.Clickable(v))
            {
                var texts = NativeTexts(v).ToArray();
                var group = Add("{" + (texts.Length == 0 ? id : string.Join(" | ", texts)) + "}", id).Key(texts);
                group.Tap = () => TapNative(v);
                Clickables(group, v, texts.FirstOrDefault());
                return;
            }
            var children = AndroidHost.Children(v).Where(Shown).ToList();
            // A FrameLayout's children are stacked: the last one is on top and covers the others.
            if (v is AW.FrameLayout && children.Count > 1) children = children.Skip(children.Count - 1).ToList();
            foreach (var c in children) Native(c);
        }

        // The views inside a list row that take their own taps (e.g. a menu icon), named "<row text> <id>".
        // They are shown at the end of the row's line.
        void Clickables(Item rowItem, AView row, string rowText)
        {
            // Each clickable view inside the row, other than the row itself, is named by id,
            // image, text or class in that order; it answers to its name and to "<row text>
            // <name>", so "Report.pdf more" picks one row's icon without #n.
            foreach (var v in Descendants(row).Where(x => x != row && AndroidHost.Clickable(x)))
            {
                var name = AndroidHost.IdName(v) ?? AndroidHost.ImageName(v) ?? AndroidHost.Text(v) ?? AndroidHost.ClassName(v);
                var image = AndroidHost.ImageName(v);
                var view = v;
                // The image name is appended only when it differs from the name already shown.
                rowItem.Line += " [" + name + (image != null && image != name ? "=" + image : "") + "]";
                Add(null, name, rowText + " " + name).Tap = () => TapNative(view);
            }
            // Icons that take no taps (e.g. a share's state) show as <id=image>.
            foreach (var v in Descendants(row).Where(x => x != row && !AndroidHost.Clickable(x) && AndroidHost.ImageName(x) != null))
                rowItem.Line += " <" + (AndroidHost.IdName(v) is string id ? id + "=" : "") + AndroidHost.ImageName(v) + ">";
        }

        /// <summary>
        /// Pre-order, starting with the view itself; a hidden view prunes its whole subtree.
        /// </summary>
        static IEnumerable<AView> Descendants(AView v)
        {
            if (!Shown(v)) yield break;
            yield return v;
            foreach (var c in AndroidHost.Children(v)) foreach (var d in Descendants(c)) yield return d;
        }

        /// <summary>
        /// Includes the view's own text, ahead of its descendants'.
        /// </summary>
        static IEnumerable<string> NativeTexts(AView v) =>
            Descendants(v).Select(AndroidHost.Text).Where(t => !string.IsNullOrEmpty(t));

        static void TapNative(AView v)
        {
            // A disabled view refuses the tap, and so does one the host reports as taking no tap.
            if (!v.Enabled) throw new DeviceError("it is disabled");
            if (!AndroidHost.Tap(v)) throw new DeviceError("nothing there takes the tap");
        }
    }

    /// <summary>
    /// A mistake by the person, not by the app: Program prints it after "??" and neither settles
    /// nor reprints, while any other exception is handled as an app crash.
    /// </summary>
    sealed class DeviceError : Exception
    {
        public DeviceError(string message) : base(message) { }
    }
}
