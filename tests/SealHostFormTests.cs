using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "SealWebHost.log");
            string line = File.ReadAllLines(log).Last(l => l.Contains("AuthComponentRegistered="));
            Assert.Contains("[Dianju] AuthComponentRegistered=" + logged.Replace("EXE", exe), line);
            bool missing = logged.StartsWith("False");
            Assert.Equal(missing ? 1 : 0, prompts.Count);
            Assert.True(!missing || prompts[0].StartsWith("未检测到点聚“授权组件”。"));
        }
    }
}
