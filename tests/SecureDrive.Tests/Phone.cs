using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace SecureDrive.Tests
{
    /// <summary>
    /// The app on the device stand-in (stubs/Device), run as a child process (the Android host is one app per
    /// process) on fresh storage, against the service at url; the commands go in on stdin, the screens come back.
    /// </summary>
    public static class Phone
    {
        public static string Run(string url, params string[] commands)
        {
            var data = Directory.CreateTempSubdirectory("sdphone").FullName;
            var output = Run(url, data, true, commands);
            Directory.Delete(data, true);
            return output;
        }

        /// <summary>The same on the phone storage at data, kept after the run (a next start of the app); fresh wipes it first.</summary>
        public static string Run(string url, string data, bool fresh, params string[] commands) => Run(url, data, fresh, commands, null, null, new string[0]);

        /// <summary>On fresh storage: the person does the first commands, and once the screen shows `shown` waits while
        /// `meanwhile` runs (another client acts), then does the rest.</summary>
        public static string Run(string url, string[] first, string shown, Action meanwhile, params string[] rest)
        {
            var data = Directory.CreateTempSubdirectory("sdphone").FullName;
            try { return Run(url, data, true, first, shown, meanwhile, rest); }
            finally { Directory.Delete(data, true); }
        }

        /// <summary>The same on the phone storage at data (kept after the run).</summary>
        public static string Run(string url, string data, bool fresh, string[] first, string shown, Action meanwhile, string[] rest)
        {
            var tfm = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var repo = tfm.Parent.Parent.Parent.Parent.Parent.FullName;
            var dll = Path.Combine(repo, "stubs", "Device", "bin", tfm.Parent.Name, tfm.Name, "Device.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { dll, "--data", data, fresh ? "--fresh" : null }) if (a != null) start.ArgumentList.Add(a);
            start.Environment["SECUREDRIVE_URL"] = url;
            using var device = Process.Start(start);
            var error = device.StandardError.ReadToEndAsync();
            var output = new StringBuilder();
            var seen = new ManualResetEventSlim(shown == null);
            device.OutputDataReceived += (s, e) => { if (e.Data == null) return; lock (output) output.Append(e.Data).Append('\n'); if (shown != null && e.Data.Contains(shown)) seen.Set(); };
            device.BeginOutputReadLine();
            device.StandardInput.Write(string.Join("\n", first) + "\n");
            device.StandardInput.Flush();
            if (seen.Wait(120000)) meanwhile?.Invoke();
            device.StandardInput.Write(string.Join("\n", rest) + "\nquit\n");
            device.StandardInput.Close();
            if (!device.WaitForExit(180000)) { device.Kill(true); throw new TimeoutException("the device did not finish:\n" + output); }
            device.WaitForExit();
            lock (output) return output + error.Result;
        }
    }
}
