using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SealWebHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            SealHostOptions options = SealHostOptions.FromArgs(args);
            // The feature values are keyed by the current executable's file name. They are written
            // before any form runs, so a browser control created later can pick them up. A renamed
            // executable gets its own fresh entries.
            int emulation = EnsureIeCompatibleMode(options.Mode, args);
            HostLog.Write(string.Format("Start mode={0}, target={1}, emulation={2}, process64={3}, os64={4}",
                options.Mode,
                string.IsNullOrEmpty(options.FilePath) ? options.Url : options.FilePath,
                emulation,
                Environment.Is64BitProcess,
                Environment.Is64BitOperatingSystem));
            // The extra zone settings apply only in dianju mode. They are written before any form
            // is created.
            if (string.Equals(options.Mode, "dianju", StringComparison.OrdinalIgnoreCase))
            {
                EnsureDianjuCompatibilitySettings();
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Only standard mode is gated by the password prompt. Cancelling or closing the prompt
            // ends the process without showing a form.
            if (string.Equals(options.Mode, "standard", StringComparison.OrdinalIgnoreCase))
            {
                if (!VerifyStandardSealPassword())
                {
                    return;
                }
                Application.Run(new StandardSealForm(options));
                return;
            }
            Application.Run(new SealHostForm(options));
        }

        /// <summary>
        /// Returns true only when the OK click matched the password. A wrong entry leaves the
        /// dialog open, with the text selected for retyping.
        /// </summary>
        private static bool VerifyStandardSealPassword()
        {
            using (Form dialog = new Form())
            using (Label title = new Label())
            using (Label info = new Label())
            using (TextBox password = new TextBox())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                dialog.Text = "标准印章发放验证";
                dialog.Icon = WindowIconHelper.Load();
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;
                dialog.ClientSize = new Size(360, 170);
                dialog.Font = new Font("Microsoft YaHei UI", 9F);
                dialog.BackColor = Color.White;

                title.Text = "请输入标准印章发放密码";
                title.AutoSize = true;
                title.Font = new Font("Microsoft YaHei UI", 11F, FontStyle.Bold);
                title.ForeColor = Color.FromArgb(0, 58, 122);
                title.Location = new Point(28, 22);

                info.Text = "验证通过后才能进入标准印章发放。";
                info.AutoSize = true;
                info.ForeColor = Color.FromArgb(91, 111, 134);
                info.Location = new Point(29, 52);

                password.Location = new Point(32, 82);
                password.Size = new Size(296, 26);
                password.UseSystemPasswordChar = true;

                ok.Text = "确定";
                ok.Size = new Size(88, 30);
                ok.Location = new Point(144, 124);
                ok.BackColor = Color.FromArgb(24, 88, 200);
                ok.ForeColor = Color.White;
                ok.FlatStyle = FlatStyle.Flat;
                ok.FlatAppearance.BorderSize = 0;

                cancel.Text = "取消";
                cancel.Size = new Size(88, 30);
                cancel.Location = new Point(240, 124);
                // Cancel closes through its DialogResult. OK has none, so Enter (AcceptButton)
                // always goes through the Click check instead of closing directly.
                cancel.DialogResult = DialogResult.Cancel;

                ok.Click += delegate
                {
                    if (password.Text == "<STANDARD_SEAL_PASSWORD>")
                    {
                        dialog.DialogResult = DialogResult.OK;
                        dialog.Close();
                    }
                    else
                    {
                        MessageBox.Show(dialog, "密码错误，请重新输入。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        password.SelectAll();
                        password.Focus();
                    }
                };

                dialog.Controls.Add(title);
                dialog.Controls.Add(info);
                dialog.Controls.Add(password);
                dialog.Controls.Add(ok);
                dialog.Controls.Add(cancel);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // Focus is set on Shown because a control cannot take focus before the form is
                // visible.
                dialog.Shown += delegate { password.Focus(); };
                return dialog.ShowDialog() == DialogResult.OK;
            }
        }

        private static int EnsureIeCompatibleMode(string mode, string[] args)
        {
            string processName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            int emulation = GetBrowserEmulationValue(mode, args);
            // Every value goes under CurrentUser, so no elevation is needed. Each feature is
            // written to both the plain path and the Wow6432Node path.
            SetFeatureControlValue("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", processName, emulation);
            SetFeatureControlValue("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", processName, emulation);
            SetFeatureControlValue("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_LOCALMACHINE_LOCKDOWN", processName, 0);
            SetFeatureControlValue("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_LOCALMACHINE_LOCKDOWN", processName, 0);
            SetFeatureControlValue("Software\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BLOCK_LMZ_SCRIPT", processName, 0);
            SetFeatureControlValue("Software\\Wow6432Node\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BLOCK_LMZ_SCRIPT", processName, 0);
            return emulation;
        }

        /// <summary>
        /// Returns 8000 only in dianju mode when some argument equals "ie8" or "8000", ignoring
        /// case. Every other case, including null args, returns 7000.
        /// </summary>
        private static int GetBrowserEmulationValue(string mode, string[] args)
        {
            if (string.Equals(mode, "dianju", StringComparison.OrdinalIgnoreCase))
            {
                if (args != null)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (string.Equals(args[i], "ie8", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(args[i], "8000", StringComparison.OrdinalIgnoreCase))
                        {
                            return 8000;
                        }
                    }
                }
                return 7000;
            }
            return 7000;
        }

        private static void EnsureDianjuCompatibilitySettings()
        {
            HostLog.Write("Ensure dianju compatibility settings.");
            SetTrustedSiteDomain("dianju.cn", "auth");
            SetTrustedSiteRange("Range22", "auth.dianju.cn");

            // Each zone value is written on its own. A failed write is only logged and does not
            // stop the ones after it.
            SetInternetZoneValue(2, "1001", 0);
            SetInternetZoneValue(2, "1200", 0);
            SetInternetZoneValue(2, "1405", 0);
            SetInternetZoneValue(2, "2201", 0);
            SetInternetZoneValue(2, "2500", 3);
        }

        /// <summary>
        /// Creates the domain key if it is absent and sets http and https to 2. Exceptions are
        /// logged, never rethrown.
        /// </summary>
        private static void SetTrustedSiteDomain(string domain, string subDomain)
        {
            try
            {
                string key = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\{0}\{1}", domain, subDomain);
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                {
                    if (rk != null)
                    {
                        rk.SetValue("http", 2, Microsoft.Win32.RegistryValueKind.DWord);
                        rk.SetValue("https", 2, Microsoft.Win32.RegistryValueKind.DWord);
                        HostLog.Write("Trusted domain set: " + key);
                    }
                }
            }
            catch (Exception ex)
            {
                HostLog.Write("Trusted domain set failed.", ex);
            }
        }

        /// <summary>
        /// The range is identified by its key name, so an existing key with that name has its host
        /// overwritten.
        /// </summary>
        private static void SetTrustedSiteRange(string rangeName, string host)
        {
            try
            {
                string key = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Ranges\{0}", rangeName);
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                {
                    if (rk != null)
                    {
                        rk.SetValue(":Range", host, Microsoft.Win32.RegistryValueKind.String);
                        rk.SetValue("http", 2, Microsoft.Win32.RegistryValueKind.DWord);
                        rk.SetValue("https", 2, Microsoft.Win32.RegistryValueKind.DWord);
                        HostLog.Write("Trusted range set: " + host);
                    }
                }
            }
            catch (Exception ex)
            {
                HostLog.Write("Trusted range set failed.", ex);
            }
        }

        /// <summary>
        /// CreateSubKey also opens an existing key, so repeated runs simply rewrite the same
        /// values.
        /// </summary>
        private static void SetInternetZoneValue(int zone, string valueName, int value)
        {
            try
            {
                string keyPath = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\{0}", zone);
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    if (rk != null)
                    {
                        rk.SetValue(valueName, value, Microsoft.Win32.RegistryValueKind.DWord);
                        HostLog.Write(string.Format("Zone value set: zone={0}, valueName={1}, value={2}", zone, valueName, value));
                    }
                }
            }
            catch (Exception ex)
            {
                HostLog.Write("Zone value set failed.", ex);
            }
        }

        /// <summary>
        /// A null key or a thrown exception leaves the value unset. The caller is never told, and
        /// only the log shows it.
        /// </summary>
        private static void SetFeatureControlValue(string subKeyPath, string valueName, int value)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKeyPath))
                {
                    if (rk != null)
                    {
                        rk.SetValue(valueName, value, Microsoft.Win32.RegistryValueKind.DWord);
                        HostLog.Write(string.Format("FeatureControl set: {0}\\{1}={2}", subKeyPath, valueName, value));
                    }
                }
            }
            catch (Exception ex)
            {
                HostLog.Write("FeatureControl set failed.", ex);
            }
        }
    }
}
