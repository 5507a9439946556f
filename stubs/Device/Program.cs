// Stand-in for the device: plays the phone. It starts the SecureDrive app's MainLauncher activity on the
// Android stand-in (stubs/Android), prints the screen and reads what the person does, from a terminal or
// from piped input. After each command it runs the app's main-thread work until the app is idle, so what
// it prints is the app's answer.
//   dotnet run --project stubs/Device -- [--data <dir>] [--fresh]
// --data is the phone's storage (default <temp>/securedrive-device); --fresh wipes it first (a new install).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Runtime;

namespace Device
{
    /// <summary>
    /// Holds the state that the command loop shares: the real stdout for the screen, the person's
    /// directory for resolving paths, and queued answers for file requests.
    /// </summary>
    static class Program
    {
        const string Help = @"commands:
  screen                      print the screen again
  tap <text> [#n]             tap what shows <text> (button, row, label, dialog button, menu item, id name); #n = n-th match
  longtap <text> [#n]         press and hold it
  type <field> <text>         type into the field named by its placeholder/hint (or its number: type 1 mario)
  toggle <text> [#n]          flip the switch beside <text>
  menu <item> [#n]            an item of the action bar menu (or of the open popup menu / action mode)
  back | home | open          the back key; leave the app (home screen); open it again from the launcher
  share <file> [<file>...]    share local files to the app from another app (SEND / SEND_MULTIPLE)
  push <file> [<file>...]     copy local files into the phone's Download folder (as over USB)
  answer <path>               the file the next camera or picker request gets (empty: cancel)
  wait [seconds]              let time pass (default 1), running the app's work
  quit";

        /// <summary>
        /// The console's stdout, taken before Console.Out is pointed at the log, so the screen
        /// still reaches the person while the app's own console writes go to logcat.txt.
        /// </summary>
        static TextWriter output;
        /// <summary>
        /// The directory the device was started in; Full resolves the person's relative paths
        /// against it because the process directory becomes "/".
        /// </summary>
        static string home;
        /// <summary>
        /// Paths given by answer commands, handed out first in, first out by AnswerFileRequest; a
        /// null entry makes that request a cancel.
        /// </summary>
        static readonly Queue<string> answers = new Queue<string>();
        /// <summary>
        /// The longest a plain Settle waits; wait passes shorter limits, which also keeps the
        /// "still busy" note from being printed.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "securedrive-device");
            bool fresh = false;
            // Any unknown argument, or --data as the last argument (the i + 1 check fails, so it
            // reaches the else), prints the usage and exits with code 2.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--fresh") fresh = true;
                else { Console.Error.WriteLine("usage: Device [--data <dir>] [--fresh]"); return 2; }
            }
            // Made absolute before the working directory becomes "/"; otherwise a relative --data
            // such as "dev" would later resolve to "/dev".
            data = Path.GetFullPath(data);
            // An Android app runs in "/", where its relative paths resolve; the person's paths resolve from here.
            home = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory("/");
            // --fresh removes the whole storage, log included; CreateDirectory then makes it
            // whether or not it existed.
            if (fresh && Directory.Exists(data)) Directory.Delete(data, true);
            Directory.CreateDirectory(data);

            // What the app writes to the console goes to the phone's log, as on Android; the screen goes to stdout.
            output = Console.Out;
            // Opened for appending, so the log keeps earlier runs unless --fresh wiped it;
            // AutoFlush writes each line out at once.
            var log = new StreamWriter(Path.Combine(data, "logcat.txt"), true) { AutoFlush = true };
            // The synchronized wrapper lets the same log writer be used from more than one thread.
            var logcat = TextWriter.Synchronized(log);
            Console.SetOut(logcat);
            Console.SetError(logcat);
            // The host gets the log, the storage root and the callback it calls when the app asks
            // for a camera or picker file.
            AndroidHost.LogCat = logcat;
            AndroidHost.DataDirectory = data;
            AndroidHost.FileRequest = AnswerFileRequest;

            output.WriteLine("device: SecureDrive on the Android stand-in; storage " + data + " (log: logcat.txt); 'help' lists the commands");
            // The host is given the assembly that holds the app's activities and starts from
            // there.
            AndroidHost.Launch(typeof(SecureDrive.Droid.MainActivity).Assembly);
            // The app's startup work runs before the first print, so the first screen shows where
            // the app settled.
            Settle();
            Show();

            // With piped input no prompt is written and each command is echoed instead, so the
            // output reads as a transcript.
            bool piped = Console.IsInputRedirected;
            while (true)
            {
                if (!piped) output.Write("> ");
                var line = Console.In.ReadLine();
                // End of input ends the device with code 0, as quit does.
                if (line == null) return 0;
                line = line.Trim();
                // Blank lines and lines starting with # are skipped, so scripts can carry notes.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (piped) output.WriteLine("> " + line);
                // The command is the first word, lowercased; rest is everything after the first
                // space, trimmed: "Tap  Save #2" gives "tap" and "Save #2".
                int space = line.IndexOf(' ');
                var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                if (command == "quit" || command == "exit") return 0;
                try
                {
                    // Commands that report false (help, answer) skip settling and reprinting the
                    // screen.
                    if (!Run(command, rest)) continue;
                }
                catch (DeviceError e) { output.WriteLine("?? " + e.Message); continue; }
                catch (Exception e) { Crash(e); }
                // Reached after a normal command and after a crash, so the screen always shows
                // what the app left behind.
                Settle();
                Show();
            }
        }

        // Runs one command; false when there is nothing new to show.
        static bool Run(string command, string rest)
        {
            switch (command)
            {
                case "help": output.WriteLine(Help); return false;
                case "screen": return true;
                // Only items with a Tap action are candidates; the found item's action runs at
                // once.
                case "tap": Find(rest, i => i.Tap, false).Tap(); return true;
                case "longtap":
                    // Find still runs, so a target that is not on the screen gives the usual
                    // error, but nothing is pressed.
                    Find(rest, i => i.Tap, false);
                    output.WriteLine("?? nothing there answers a long press (the app handles none)");
                    return true;
                case "toggle": Find(rest, i => i.Toggle, false).Toggle(); return true;
                // menuOnly limits the search to menu items, so a page button with the same text
                // cannot be hit.
                case "menu": Find(rest, i => i.Tap, true).Tap(); return true;
                case "type": TypeInto(rest); return true;
                case "back": AndroidHost.Back(); return true;
                case "home": AndroidHost.Home(); return true;
                case "open": AndroidHost.Open(); return true;
                case "share": Share(Words(rest)); return true;
                case "push":
                    // Each file is checked and copied in turn, by its file name into the Download
                    // folder, overwriting; a missing file stops the loop after the earlier files
                    // were copied.
                    foreach (var f in Words(rest))
                        if (!File.Exists(Full(f))) throw new DeviceError("no file " + Full(f));
                        else File.Copy(Full(f), Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path, Path.GetFileName(f)), true);
                    return true;
                case "answer":
                    // Answers queue up: two answer commands serve the next two requests in order,
                    // and an empty one cancels its request.
                    answers.Enqueue(rest.Length == 0 ? null : Full(Unquote(rest)));
                    output.WriteLine("(the next camera or picker request gets " + (rest.Length == 0 ? "nothing: cancelled" : Full(Unquote(rest))) + ")");
                    return false;
                case "wait":
                    // Parsed with the invariant culture, so "0.5" is half a second whatever the
                    // machine's locale.
                    var seconds = rest.Length == 0 ? 1 : double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
                    var end = DateTime.UtcNow.AddSeconds(seconds);
                    // Settles with the time left, then sleeps 20 ms, so work that falls due during
                    // the wait still runs before the screen is printed.
                    while (DateTime.UtcNow < end) { Settle(end - DateTime.UtcNow); Thread.Sleep(20); }
                    return true;
                default: throw new DeviceError("unknown command '" + command + "' ('help' lists them)");
            }
        }

        // ---- addressing what is on the screen ----

        // The items on top answer: a dialog covers the page and menus, a popup menu covers the page.
        static List<Item> Reachable(Screen screen, Func<Item, Delegate> action, bool menuOnly)
        {
            // Candidates are the items that have the requested action and, for menu commands, are
            // menu items.
            var items = screen.Items.Where(i => action(i) != null && (!menuOnly || i.IsMenu)).ToList();
            // The top layer is taken over all items, not just the candidates, so an open dialog
            // hides the page even when nothing in the dialog has the action: with a dialog up,
            // "toggle Wi-Fi" finds nothing.
            int top = screen.Items.Count == 0 ? 0 : screen.Items.Max(i => i.Layer);
            // OrderBy is stable and puts false first, so page items come before menu items and #n
            // counts page matches first.
            return items.Where(i => i.Layer == top).OrderBy(i => i.IsMenu).ToList();
        }

        /// <summary>
        /// Tries exact, then prefix, then substring matches, case-insensitively; the first pass
        /// with any match wins, so an exact "Save" beats "Save as" and #n counts only within that
        /// pass.
        /// </summary>
        static Item Find(string target, Func<Item, Delegate> action, bool menuOnly)
        {
            target = target.Trim();
            int nth = 1;
            // A trailing " #<number>" picks the n-th match: "Delete #2" gives nth 2 and target
            // "Delete"; a non-numeric tail such as "#tag" stays part of the target.
            int hash = target.LastIndexOf(" #");
            if (hash >= 0 && int.TryParse(target.Substring(hash + 2), out int n)) { nth = n; target = target.Substring(0, hash).Trim(); }
            // Unquoted only after #n is removed, so "\"Open file\" #2" works.
            target = Unquote(target);
            if (target.Length == 0) throw new DeviceError("say what to use");
            var items = Reachable(Screen.Read(), action, menuOnly);
            foreach (var match in new Func<string, bool>[]
            {
                k => string.Equals(k, target, StringComparison.OrdinalIgnoreCase),
                k => k.StartsWith(target, StringComparison.OrdinalIgnoreCase),
                k => k.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0,
            })
            {
                var found = items.Where(i => i.Keys.Any(match)).ToList();
                if (found.Count == 0) continue;
                // An #n past the matches is an error rather than a reason to try a looser pass.
                if (nth < 1 || nth > found.Count) throw new DeviceError("only " + found.Count + " match '" + target + "'");
                return found[nth - 1];
            }
            throw new DeviceError("nothing on the screen answers to '" + target + "'");
        }

        // type <field> <text>: the longest leading words that name a field exactly, or "quoted name", or a number.
        static void TypeInto(string rest)
        {
            // Candidates are the fields on the top layer, in screen order; a numeric field name
            // indexes this same list.
            var items = Reachable(Screen.Read(), i => i.Type, false);
            string field = null, text = "";
            // A quoted field name runs to the second quote: "\"User name\" mario" gives field
            // "User name" and text "mario", the +2 skipping both quotes.
            if (rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0)
            {
                field = rest.Substring(1, rest.IndexOf('"', 1) - 1);
                text = rest.Substring(field.Length + 2).TrimStart();
            }
            else
            {
                var words = rest.Split(' ');
                // The longest leading run of words that exactly names a field wins: with a field
                // "Last name", "Last name Rossi" tries all three words, then "Last name", leaving
                // "Rossi"; when every word names the field, the text is empty.
                for (int k = words.Length; k >= 1 && field == null; k--)
                {
                    var name = string.Join(" ", words.Take(k));
                    if (items.Any(i => i.Keys.Any(key => string.Equals(key, name, StringComparison.OrdinalIgnoreCase)))) { field = name; text = string.Join(" ", words.Skip(k)); }
                }
                // With no exact name the first word is the field, and a number there picks the
                // n-th field counted from 1.
                if (field == null)
                {
                    field = words[0];
                    text = string.Join(" ", words.Skip(1));
                    if (int.TryParse(field, out int n))
                    {
                        if (n < 1 || n > items.Count) throw new DeviceError("there are " + items.Count + " fields on the screen");
                        items[n - 1].Type(text);
                        return;
                    }
                }
            }
            // A field given as one word or in quotes still goes through Find, so prefixes and
            // substrings of a name work.
            Find(field, i => i.Type, false).Type(text);
        }

        // ---- other apps and the phone ----

        static void Share(List<string> files)
        {
            if (files.Count == 0) throw new DeviceError("share needs at least one file");
            var paths = files.Select(Full).ToList();
            foreach (var p in paths) if (!File.Exists(p)) throw new DeviceError("no file " + p);
            // Each file's MIME type comes from its extension, with application/octet-stream when
            // unknown; Distinct collapses repeats.
            var types = paths.Select(p => Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(p).TrimStart('.')) ?? "application/octet-stream").Distinct().ToList();
            var majors = types.Select(t => t.Split('/')[0]).Distinct().ToList();
            var type = types.Count == 1 ? types[0] : majors.Count == 1 ? majors[0] + "/*" : "*/*";
            var uris = paths.Select(p => Android.Net.Uri.FromFile(new Java.IO.File(p))).ToList();
            // One path sends SEND with one stream; two or more, even the same file twice, send
            // SEND_MULTIPLE with a list.
            var intent = new Intent(paths.Count == 1 ? Intent.ActionSend : Intent.ActionSendMultiple).SetType(type);
            if (paths.Count == 1) intent.PutExtra(Intent.ExtraStream, uris[0]);
            else intent.PutParcelableArrayListExtra(Intent.ExtraStream, uris.Cast<IParcelable>().ToList());
            // The app's intent filters are checked first, so a share they would not take is
            // reported instead of started.
            if (AndroidHost.Resolve(intent) == null) throw new DeviceError("SecureDrive is not offered for " + intent.Action + " of " + type + " (its intent filters do not take it)");
            AndroidHost.StartActivity(intent);
        }

        /// <summary>
        /// Uses a queued answer when there is one; otherwise asks on the console and reads the next
        /// input line, which in a piped script is the following line.
        /// </summary>
        static string AnswerFileRequest(Intent intent)
        {
            string path;
            if (answers.Count > 0) path = answers.Dequeue();
            else
            {
                output.Write("?? " + AndroidHost.Describe(intent) + " wants a file; its path (empty: cancel): ");
                var line = Console.In.ReadLine()?.Trim();
                // Echoed when piped, matching how commands are echoed.
                if (Console.IsInputRedirected) output.WriteLine(line);
                path = string.IsNullOrEmpty(line) ? null : Full(Unquote(line));
            }
            if (path != null && !File.Exists(path)) output.WriteLine("?? no file " + path + ": cancelled");
            return path;
        }

        // ---- running and showing ----

        static void Settle() => Settle(Timeout);

        /// <summary>
        /// Runs the app's main-thread work until it is idle or the deadline passes; the time left
        /// is clamped at zero.
        /// </summary>
        static void Settle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            // A crash in the app's work is reported and the work is run again with the time left,
            // so work queued after the throwing item still runs; only a normal return leaves the
            // loop.
            while (true)
            {
                try
                {
                    // The busy note is printed only for a full-length Settle, not for the slices a
                    // wait command runs.
                    if (!AndroidHost.RunUntilIdle(end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero) && timeout >= Timeout)
                        output.WriteLine("(the app is still busy after " + (int)timeout.TotalSeconds + " s)");
                    return;
                }
                catch (Exception e) { Crash(e); }
            }
        }

        // An exception out of the app's main-thread work: on a phone the app would stop here.
        static void Crash(Exception e)
        {
            // Walks to the innermost exception so the printed line names the first cause rather
            // than a wrapper.
            var inner = e;
            while (inner.InnerException != null) inner = inner.InnerException;
            output.WriteLine("!! the app threw " + inner.GetType().FullName + ": " + inner.Message);
            // Only the first frame of the trace is shown, with "at " removed; an exception with no
            // trace prints an empty place.
            output.WriteLine("   at " + (inner.StackTrace ?? "").Split('\n').FirstOrDefault()?.Trim().Replace("at ", ""));
            // The whole exception, wrappers and full trace included, goes to the log.
            AndroidHost.LogCat.WriteLine("E/Device: " + e);
        }

        static void Show()
        {
            // Events such as toasts are printed before the screen, each with "* ".
            foreach (var e in AndroidHost.TakeEvents()) output.WriteLine("* " + e);
            // A failure to read the screen is printed as text and does not count as an app crash.
            try { output.WriteLine(Screen.Read()); }
            catch (Exception e) { output.WriteLine("?? the screen could not be read: " + e); }
            output.WriteLine();
        }

        /// <summary>
        /// Splits on spaces but keeps a quoted part as one word without its quotes: share a.txt "my
        /// file.pdf" gives a.txt and my file.pdf.
        /// </summary>
        static List<string> Words(string text)
        {
            var words = new List<string>();
            for (int i = 0; i < text.Length;)
            {
                if (text[i] == ' ') { i++; continue; }
                // A word ends at its closing quote when it starts with a quote, else at the next
                // space.
                int end = text[i] == '"' ? text.IndexOf('"', i + 1) : text.IndexOf(' ', i);
                if (end < 0) end = text.Length;
                // For a quoted word the closing quote is kept so Unquote removes both; an unclosed
                // quote runs to the end and keeps its opening quote.
                words.Add(Unquote(text.Substring(i, Math.Min(end + (text[i] == '"' ? 1 : 0), text.Length) - i)));
                // Steps past the space or closing quote that ended the word.
                i = end + 1;
            }
            return words;
        }

        /// <summary>
        /// Relative paths resolve from the directory the device was started in; absolute paths stay
        /// as given.
        /// </summary>
        static string Full(string path) => Path.GetFullPath(path, home);

        /// <summary>
        /// Quotes are removed only when both ends carry one and there are at least two characters.
        /// </summary>
        static string Unquote(string s) => s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;
    }
}
