using System;
using System.Diagnostics;
using System.IO;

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
            try { return RunIn(data, url, commands); }
            finally { Directory.Delete(data, true); }
        }

        /// <summary>The same on the phone storage data (kept, as an installed app's storage is; files put there beforehand stay).</summary>
        public static string RunIn(string data, string url, params string[] commands)
        {
            var tfm = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var repo = tfm.Parent.Parent.Parent.Parent.Parent.FullName;
            var dll = Path.Combine(repo, "stubs", "Device", "bin", tfm.Parent.Name, tfm.Name, "Device.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { dll, "--data", data }) start.ArgumentList.Add(a);
            start.Environment["SECUREDRIVE_URL"] = url;
            using var device = Process.Start(start);
            var error = device.StandardError.ReadToEndAsync();
            device.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
            device.StandardInput.Close();
            var output = device.StandardOutput.ReadToEndAsync();
            if (!device.WaitForExit(180000)) { device.Kill(true); throw new TimeoutException("the device did not finish:\n" + output.Result); }
            return output.Result + error.Result;
        }
    }
}
