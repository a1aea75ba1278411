/*
 * Drives the nine subassembly classes through the host and checks the proxy lifecycle. A first use
 * compiles a proxy into lib/, and each class forwards four calls that each print one line. A proxy
 * is reused while the template is not newer and rebuilt once it is. An existing proxy is loaded
 * when the template is gone. A template that does not compile fails the class and leaves no proxy.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Subassembly.Tests
{
    public class JobTests
    {
        static readonly (string Class, string Xaml, string Version)[] All =
        {
            ("小段付盛土3", "a717796a169b4861be4eecaf5b0839d1", "10.4.524.0"),
            ("小段付盛土7b", "edcbaac7b186446ca7f29a082e9ec45f", "10.3.525.0"),
            ("小段付盛土2R", "8e24cc050fcb48afa5d433ae3e6620a2", "10.4.524.0"),
            ("小段付盛土4", "232676788d3149ec9f11fe48e5fdbce5", "10.3.525.0"),
            ("小段付盛土7", "413f92fc0db6459db431839d0da57f31", "10.3.525.0"),
            ("小段付盛土3a", "70cd7340c4024b8abc1ce7c306dd512b", "10.4.524.0"),
            ("小段付盛土9", "d9c32eea1a4949b4912921438111a632", "10.3.525.0"),
            ("小段付盛土", "3f68229cc0cc44ec857ed49ee4edff6c", "10.3.525.0"),
            ("小段付盛土7d", "1680dbee8c68439bbb6b7bf0b480b79c", "10.3.525.0"),
        };

        static readonly string[] AllClasses = All.Select(s => s.Class).ToArray();

        public static TheoryData<string, string, string> Subassemblies()
        {
            var data = new TheoryData<string, string, string>();
            foreach (var s in All)
                data.Add(s.Class, s.Xaml, s.Version);
            return data;
        }

        static string[] FourLines(string className, string xamlName, string version) =>
            new[] { "Draw", "GetLogicalNames", "GetInputParameters", "GetOutputParameters" }
                .Select(method => $"{method} {className} {xamlName} {version}").ToArray();

        /// <summary>
        /// Lines are concatenated in the order of All, so a multi-class run expects the host to
        /// handle classes in argument order.
        /// </summary>
        static readonly string[] AllLines = All.SelectMany(s => FourLines(s.Class, s.Xaml, s.Version)).ToArray();

        [Theory]
        [MemberData(nameof(Subassemblies))]
        public void ClassBuildsItsProxyBesideTheLibraryAndForwardsTheFourCalls(string className, string xamlName, string version)
        {
            using var host = new HostRun();

            var run = host.Run(className);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(FourLines(className, xamlName, version), run.Lines);
            Assert.True(File.Exists(host.ProxyDll(xamlName)));
        }

        [Fact]
        public void ProxyIsReusedWhileTheTemplateIsNotNewerAndRebuiltWhenItIs()
        {
            using var host = new HostRun();
            Assert.Equal(0, host.Run(AllClasses).ExitCode);
            // Proxies and template get the same write time. The constructor rebuilds only when the
            // proxy is strictly older, so equal times must mean reuse.
            var written = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            foreach (var s in All)
                File.SetLastWriteTimeUtc(host.ProxyDll(s.Xaml), written);
            File.SetLastWriteTimeUtc(host.Template, written);

            Assert.Equal(AllLines, host.Run(AllClasses).Lines);
            // Unchanged timestamps show that no proxy was recompiled.
            Assert.All(All, s => Assert.Equal(written, File.GetLastWriteTimeUtc(host.ProxyDll(s.Xaml))));

            // One hour newer is enough to trip the strict comparison. A rebuilt proxy takes the
            // current time, which is later than the stamped one.
            File.SetLastWriteTimeUtc(host.Template, written.AddHours(1));
            Assert.Equal(AllLines, host.Run(AllClasses).Lines);
            Assert.All(All, s => Assert.True(File.GetLastWriteTimeUtc(host.ProxyDll(s.Xaml)) > written));
        }

        [Fact]
        public void ExistingProxyIsUsedWhenTheTemplateIsMissing()
        {
            using var host = new HostRun();
            Assert.Equal(0, host.Run(AllClasses).ExitCode);
            // With the template gone, the constructor loads the existing proxy without any date
            // check.
            File.Delete(host.Template);

            var run = host.Run(AllClasses);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(AllLines, run.Lines);
        }

        [Fact]
        public void BrokenTemplateFailsTheFirstUseAndLeavesNoProxy()
        {
            using var host = new HostRun();
            Assert.Equal(0, host.Run(AllClasses).ExitCode);
            File.WriteAllText(host.Template, "this is not C#");
            // The first run already built every proxy, so the template is stamped in the future to
            // count as newer. The constructor then deletes each old proxy before the compile
            // fails.
            File.SetLastWriteTimeUtc(host.Template, DateTime.UtcNow.AddHours(1));

            foreach (var s in All)
            {
                var run = host.Run(s.Class);

                Assert.NotEqual(0, run.ExitCode);
                // The compile error is thrown from the static constructor, so it reaches the host
                // wrapped in TypeInitializationException.
                Assert.Contains("TypeInitializationException", run.Errors);
                Assert.Contains("Failed to compile assembly from source!", run.Errors);
                Assert.False(File.Exists(host.ProxyDll(s.Xaml)));
            }
        }
    }
}
