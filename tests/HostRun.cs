/*
 * Copies the host, its config and the proxy template into host/ and the library into lib/ of a
 * fresh temporary folder, so each test has its own layout. Any proxy is then written beside the
 * library, not beside the host. Run starts the host under mono with the library path and class
 * names, and returns the exit code, the non-empty output lines and the error text. Dispose deletes
 * the whole folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Subassembly.Tests
{
    /// <summary>
    /// A fresh temporary folder with the built host stand-in and the template in host/, and a copy
    /// of Subassembly.dll in lib/; runs the host under mono there.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        public string Root { get; } = Directory.CreateTempSubdirectory("subassembly-").FullName;
        public string HostDir => Path.Combine(Root, "host");
        public string LibraryDir => Path.Combine(Root, "lib");
        public string Template => Path.Combine(HostDir, "ProxyDllTemplate.tpl");

        public HostRun()
        {
            Directory.CreateDirectory(HostDir);
            Directory.CreateDirectory(LibraryDir);
            // Source paths come from assembly metadata, so the copies always match the build.
            foreach (string name in new[] { "Host.exe", "Host.exe.config", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(Built("HostDir"), name), Path.Combine(HostDir, name));
            File.Copy(Path.Combine(Built("LibraryDir"), "Subassembly.dll"), Path.Combine(LibraryDir, "Subassembly.dll"));
        }

        /// <summary>
        /// The proxy name follows the constructor's pattern: the XAML id plus "_Proxy.dll", inside
        /// lib/.
        /// </summary>
        public string ProxyDll(string xamlName) => Path.Combine(LibraryDir, xamlName + "_Proxy.dll");

        public (int ExitCode, string[] Lines, string Errors) Run(params string[] classNames)
        {
            var start = new ProcessStartInfo("mono")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                WorkingDirectory = Root,
            };
            // Together with the UTF-8 output encoding, this lets the Japanese class names in the
            // host's output arrive intact.
            start.Environment["LANG"] = "C.UTF-8";
            start.ArgumentList.Add(Path.Combine(HostDir, "Host.exe"));
            start.ArgumentList.Add(Path.Combine(LibraryDir, "Subassembly.dll"));
            foreach (string name in classNames)
                start.ArgumentList.Add(name);
            using Process process = Process.Start(start)!;
            // Standard error is drained asynchronously while standard output is read to the end.
            // This stops either pipe from filling and stalling the child.
            var errors = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // RemoveEmptyEntries drops the empty piece after the final newline, so Lines holds
            // only real lines.
            return (process.ExitCode, output.Split('\n', StringSplitOptions.RemoveEmptyEntries), errors.Result);
        }

        public void Dispose() => Directory.Delete(Root, true);

        /// <summary>
        /// First throws if the build did not stamp the requested key.
        /// </summary>
        static string Built(string key) =>
            typeof(HostRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value!;
    }
}
