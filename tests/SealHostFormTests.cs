/*
 * Shows a dianju-mode SealHostForm with every prompt answered No, then reads what the form logged
 * to the Log folder beside the test binaries. The first test sets up the auth component's COM
 * registration in HKCR before showing the form. The second test clicks the header's browser button
 * and looks for the target address in the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SealWebHost.Tests
{
    public class SealHostFormTests
    {
        private const string AuthServerKey = @"CLSID\{9582D6B0-377B-4498-B93B-A4DA0AD7288F}\InprocServer32";

        [Theory]
        [InlineData(null, "False, detail=CLSID={9582D6B0-377B-4498-B93B-A4DA0AD7288F}, 32=not found")]
        [InlineData("", "False")]
        [InlineData("\"EXE\" /s", "True, detail=CLSID={9582D6B0-377B-4498-B93B-A4DA0AD7288F}, 32=EXE, version=")]
        [InlineData("/missing/DJLicReg.dll", "True")]
        public void DianjuLoadChecksTheAuthComponent(string server, string logged)
        {
            string exe = typeof(SealHostForm).Assembly.Location;
            // Each case starts with no registration. Null leaves it absent; any other value
            // becomes the InprocServer32 default value, with EXE replaced by this assembly's path.
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\{9582D6B0-377B-4498-B93B-A4DA0AD7288F}", false);
            if (server != null)
            {
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(AuthServerKey))
                {
                    key.SetValue(null, server.Replace("EXE", exe));
                }
            }

            List<string> prompts;
            using (SealHostForm form = new SealHostForm(SealHostOptions.FromArgs(new[] { "dianju" })))
            {
                prompts = MessageBoxes.Answer(DialogResult.No, form.Show);
            }

            // The last matching line is taken because the log file also holds lines from earlier
            // cases.
            string line = ReadLog().Split('\n').Last(l => l.Contains("AuthComponentRegistered="));
            // An absent or empty server logs False and gives one prompt. A quoted path with a
            // switch is logged bare. A path to a file that does not exist still logs True and
            // gives no prompt.
            Assert.Contains("[Dianju] AuthComponentRegistered=" + logged.Replace("EXE", exe), line);
            bool missing = logged.StartsWith("False");
            Assert.Equal(missing ? 1 : 0, prompts.Count);
            Assert.True(!missing || prompts[0].StartsWith("未检测到点聚“授权组件”。"));
        }

        [Fact]
        public void OpenInBrowserHandsTheSiteToTheShell()
        {
            using (SealHostForm form = new SealHostForm(SealHostOptions.FromArgs(new[] { "dianju", "ie8" })))
            {
                MessageBoxes.Answer(DialogResult.No, form.Show);
                Panel header = (Panel)typeof(SealHostForm).GetField("header", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Contains(header.Controls.OfType<Label>(), label => label.Text == "点聚授权（兼容模式）");
                header.Controls.OfType<Button>().Single(button => button.Text == "浏览器打开").PerformClick();
            }

            Assert.Contains("[Dianju] OpenExternalBrowser target=http://auth.dianju.cn/KeyAuth/module/login/login.html", ReadLog());
        }

        private static string ReadLog()
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "SealWebHost.log"));
        }
    }
}
