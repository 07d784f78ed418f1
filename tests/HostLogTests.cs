/*
 * Checks where HostLog.Write puts its lines and how they look. One test writes from this AppDomain
 * and reads back two log files. The other writes from a second AppDomain whose base folder is
 * named WebHost, and expects the line both in that folder's Log and in its parent's Log.
 */
using System;
using System.IO;
using Xunit;

namespace SealWebHost.Tests
{
    public class HostLogTests
    {
        [Fact]
        public void WriteAppendsATimestampedLineWithTheException()
        {
            // The Guid makes the line unique to this run. Its text has only hex digits and
            // hyphens, so it can go into the regex pattern unescaped.
            string message = "test " + Guid.NewGuid();
            HostLog.Write(message, new InvalidOperationException("boom"));

            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The per-user folder and the Log folder beside the test binaries must both hold the
            // line: a millisecond timestamp and the message, then the exception's type and message
            // on the next line.
            foreach (string dir in new[] { Path.Combine(localAppData, "TELVILORClientTool", "Log"), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log") })
            {
                string text = File.ReadAllText(Path.Combine(dir, "SealWebHost.log"));
                Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} " + message + @"\r?\nSystem.InvalidOperationException: boom", text);
            }
        }

        [Fact]
        public void WriteFromAWebHostFolderAlsoLogsInItsParent()
        {
            string webHost = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "WebHost");
            Directory.CreateDirectory(webHost);
            foreach (Type type in new[] { typeof(HostLog), typeof(LogWriter) })
            {
                // Copying both assemblies lets the new domain load them from its own base folder.
                File.Copy(type.Assembly.Location, Path.Combine(webHost, Path.GetFileName(type.Assembly.Location)));
            }
            AppDomain domain = AppDomain.CreateDomain("WebHost", null, new AppDomainSetup { ApplicationBase = webHost });
            try
            {
                // LogWriter derives from MarshalByRefObject, so this returns a proxy, and Write
                // runs inside the WebHost domain with that domain's base directory.
                LogWriter writer = (LogWriter)domain.CreateInstanceAndUnwrap(typeof(LogWriter).Assembly.FullName, typeof(LogWriter).FullName);
                writer.Write("from WebHost");
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            string root = Path.GetDirectoryName(webHost);
            foreach (string dir in new[] { webHost, root })
            {
                Assert.Contains(" from WebHost", File.ReadAllText(Path.Combine(dir, "Log", "SealWebHost.log")));
            }
            Directory.Delete(root, true);
        }

        public sealed class LogWriter : MarshalByRefObject
        {
            public void Write(string message)
            {
                HostLog.Write(message);
            }
        }
    }
}
