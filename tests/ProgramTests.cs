/*
 * Checks what SealHostOptions.FromArgs returns, then runs the program's Main in this process and
 * reads the HKCU values it leaves behind. MessageBoxes answers Main's prompts. For the registry
 * tests it also closes the open windows once the boxes stop, so Main returns. The password test
 * types into the dialog from its own timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SealWebHost.Tests
{
    public class ProgramTests
    {
        private const string FeatureControl = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\";

        [Fact]
        public void FirstArgumentChoosesTheMode()
        {
            // The mode comes back lowercased, so DIANJU becomes dianju, and dianju mode has no
            // page path.
            Assert.Equal("level2", SealHostOptions.FromArgs(new[] { "level2" }).Mode);
            SealHostOptions dianju = SealHostOptions.FromArgs(new[] { "DIANJU" });
            Assert.Equal("dianju", dianju.Mode);
            Assert.Null(dianju.FilePath);

            string page = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web", "SealIssue", "standard-seal-issue.html");
            // Null and unrecognised arguments both fall back to standard mode, whose page lies
            // under Web\SealIssue beside the test binaries.
            foreach (string[] args in new[] { null, new[] { "unknown" } })
            {
                SealHostOptions standard = SealHostOptions.FromArgs(args);
                Assert.Equal("standard", standard.Mode);
                Assert.Equal(page, standard.FilePath);
            }
        }

        [Fact]
        public void StandardPageShipsWithTheProgram()
        {
            Assert.True(File.Exists(SealHostOptions.FromArgs(null).FilePath));
        }

        [Theory]
        [InlineData(new[] { "level2" }, 7000)]
        [InlineData(new[] { "dianju" }, 7000)]
        [InlineData(new[] { "dianju", "ie8" }, 8000)]
        [InlineData(new[] { "dianju", "x", "8000" }, 8000)]
        public void StartWritesBrowserEmulation(string[] args, int expected)
        {
            // Deleting the whole tree first, with no error if it is absent, means the values read
            // below can only come from this run of Main.
            Registry.CurrentUser.DeleteSubKeyTree(FeatureControl, false);
            MessageBoxes.Answer(DialogResult.No, () => RunMain(args), closeWindows: true);

            string process = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            // Main runs in the test process, so the values are keyed by the runner's executable
            // name. level2 or dianju alone gives 7000. ie8 as the second argument, or 8000 as the
            // third, gives 8000. The values are compared as boxed ints, so they must be DWORDs.
            Assert.Equal(expected, ReadValue(FeatureControl + "FEATURE_BROWSER_EMULATION", process));
            Assert.Equal(0, ReadValue(FeatureControl + "FEATURE_LOCALMACHINE_LOCKDOWN", process));
        }

        [Fact]
        public void DianjuStartWritesTrustedSitesAndZone()
        {
            const string settings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\";
            Registry.CurrentUser.DeleteSubKeyTree(settings + "ZoneMap", false);
            Registry.CurrentUser.DeleteSubKeyTree(settings + "Zones", false);
            MessageBoxes.Answer(DialogResult.No, () => RunMain(new[] { "dianju" }), closeWindows: true);

            // Both schemes under dianju.cn\auth, and the https range for auth.dianju.cn, map to
            // zone 2, the Trusted sites zone; two settings of that zone are checked after them.
            Assert.Equal(2, ReadValue(settings + @"ZoneMap\Domains\dianju.cn\auth", "http"));
            Assert.Equal(2, ReadValue(settings + @"ZoneMap\Domains\dianju.cn\auth", "https"));
            Assert.Equal("auth.dianju.cn", ReadValue(settings + @"ZoneMap\Ranges\Range22", ":Range"));
            Assert.Equal(2, ReadValue(settings + @"ZoneMap\Ranges\Range22", "https"));
            Assert.Equal(0, ReadValue(settings + @"Zones\2", "1200"));
            Assert.Equal(3, ReadValue(settings + @"Zones\2", "2500"));
        }

        [Fact]
        public void StandardPasswordDialogRefusesAWrongPassword()
        {
            List<string> texts;
            using (Timer typing = new Timer { Interval = 150 })
            {
                typing.Tick += delegate
                {
                    Form dialog = Application.OpenForms.Cast<Form>().Single(form => form.Text == "标准印章发放验证");
                    TextBox password = dialog.Controls.OfType<TextBox>().Single();
                    // The first tick finds an empty box, types wrong and clicks 确定. The error box
                    // is answered OK. The next tick sees the typed text and clicks 取消, which lets
                    // Main return.
                    Button button = dialog.Controls.OfType<Button>().Single(b => b.Text == (password.Text == "" ? "确定" : "取消"));
                    password.Text = password.Text == "" ? "wrong" : password.Text;
                    button.PerformClick();
                };
                typing.Start();
                texts = MessageBoxes.Answer(DialogResult.OK, () => RunMain(new[] { "standard" }));
            }

            // Exactly one message box, the wrong-password notice, and no window left open.
            Assert.Equal(new[] { "密码错误，请重新输入。" }, texts);
            Assert.Empty(Application.OpenForms);
        }

        private static void RunMain(string[] args)
        {
            // Program and its Main are non-public, so both are looked up by name. The args array
            // is wrapped in object[] so that it is passed as the single parameter.
            typeof(SealHostOptions).Assembly.GetType("SealWebHost.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });
        }

        private static object ReadValue(string key, string name)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key))
            {
                return rk == null ? null : rk.GetValue(name);
            }
        }
    }
}
