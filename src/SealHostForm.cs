/*
 * Shows a web page inside a borderless WinForms window whose painted header provides dragging,
 * refresh, open-in-external-browser, minimize, custom maximize and close. The constructor builds
 * the header, a content panel and a WebBrowser whose ObjectForScripting is a BrowserScriptBridge.
 * The Load handler then chooses the target: a non-empty FilePath wins over Url. In "dianju" mode
 * it first checks a COM class registration in the 32-bit registry view. In that mode it also logs
 * browser events through HostLog and injects a script after each completed document. The script
 * reports back through window.external.Log, which reaches LogBrowser.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SealWebHost
{
    internal sealed class SealHostForm : Form
    {
        /// <summary>
        /// COM class id looked up under HKEY_CLASSES_ROOT\CLSID to decide whether the "dianju" auth
        /// component is registered.
        /// </summary>
        private const string DianjuLicRegClsid = "{9582D6B0-377B-4498-B93B-A4DA0AD7288F}";

        private readonly SealHostOptions options;
        private readonly Panel header;
        private readonly Panel contentPanel;
        private readonly WebBrowser webBrowser;
        private readonly BrowserScriptBridge scriptBridge;
        /// <summary>
        /// Tracks the custom maximize done by ToggleWindowSize, separately from WindowState, which
        /// only the minimize button changes.
        /// </summary>
        private bool isWindowMaximized;
        /// <summary>
        /// Bounds saved just before the custom maximize and restored when it is toggled back.
        /// </summary>
        private Rectangle restoreBounds;

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        public SealHostForm(SealHostOptions options)
        {
            this.options = options;
            Text = options.Title;
            Icon = WindowIconHelper.Load();
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            // "level2" and "dianju" get a size derived from the primary screen's working area;
            // every other mode uses fixed sizes.
            bool isLargeWebMode = IsLargeWebMode(options.Mode);
            MinimumSize = isLargeWebMode ? GetLargeWebMinimumSize() : new Size(1060, 720);
            BackColor = Color.White;
            Font = new Font("Microsoft YaHei UI", 9.0F);
            Size = isLargeWebMode ? GetLargeWebInitialSize() : new Size(1120, 760);

            header = BuildHeader();
            Controls.Add(header);

            contentPanel = new Panel
            {
                BackColor = Color.FromArgb(246, 250, 255),
                Padding = new Padding(0)
            };
            Controls.Add(contentPanel);

            webBrowser = new WebBrowser
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                ScriptErrorsSuppressed = true
            };
            // The bridge forwards script messages to LogBrowser, so they are written only in
            // "dianju" mode.
            scriptBridge = new BrowserScriptBridge(LogBrowser);
            // Script on the page reaches this object as window.external, and the injected
            // diagnostics call window.external.Log on it.
            webBrowser.ObjectForScripting = scriptBridge;
            contentPanel.Controls.Add(webBrowser);
            // Wires browser events only in "dianju" mode, and does so once here rather than per
            // navigation.
            AttachBrowserDiagnostics();

            // The header and content are positioned by hand instead of docked, so every resize
            // must re-run the layout.
            Resize += delegate { LayoutHostControls(); };
            LayoutHostControls();
            Load += SealHostForm_Load;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Recenters using the size the form has when it is first shown.
            CenterToScreen();
        }

        private Panel BuildHeader()
        {
            Panel header = new Panel
            {
                Location = new Point(0, 0),
                Height = 58,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            header.Paint += Header_Paint;

            Label title = new Label
            {
                AutoSize = true,
                Text = options.Title + "（兼容模式）",
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                Font = new Font("Microsoft YaHei UI", 12.0F, System.Drawing.FontStyle.Bold),
                Location = new Point(20, 19)
            };
            header.Controls.Add(title);
            // With no native title bar, pressing on the header or its title label starts the
            // window drag; the buttons do not subscribe, so clicking them never drags.
            header.MouseDown += Header_MouseDown;
            title.MouseDown += Header_MouseDown;

            Button refresh = CreateHeaderButton("刷新");
            refresh.Click += delegate { webBrowser.Refresh(); };
            header.Controls.Add(refresh);

            Button openBrowser = CreateHeaderButton("浏览器打开");
            openBrowser.Click += delegate { OpenExternalBrowser(); };
            header.Controls.Add(openBrowser);

            Button min = CreateWindowButton("—");
            min.Click += delegate { WindowState = FormWindowState.Minimized; };
            header.Controls.Add(min);

            Button max = CreateWindowButton("□");
            max.Click += delegate { ToggleWindowSize(max); };
            header.Controls.Add(max);

            Button close = CreateWindowButton("✕");
            close.Click += delegate { Close(); };
            header.Controls.Add(close);
            // Right-aligns the buttons from the header width. For a 1120-pixel header: close 1076,
            // max 1038, min 1000, open-browser 884 (98 wide, ending at 982) and refresh 812 (64
            // wide, ending at 876).
            header.Resize += delegate
            {
                close.Left = header.Width - 44;
                max.Left = header.Width - 82;
                min.Left = header.Width - 120;
                openBrowser.Left = header.Width - 236;
                refresh.Left = header.Width - 308;
            };
            return header;
        }

        private static bool IsLargeWebMode(string mode)
        {
            return string.Equals(mode, "level2", StringComparison.OrdinalIgnoreCase)
                || string.Equals(mode, "dianju", StringComparison.OrdinalIgnoreCase);
        }

        private static Size GetLargeWebInitialSize()
        {
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            // Clamps to 1280–1480 by 1–860 after leaving an 80-pixel margin, then never exceeds
            // the working area. For 1920×1040 the result is 1480×860. For 1366×728 it is 1286
            // wide, and the height of 760 is cut back to 728.
            int preferredWidth = Math.Min(1480, Math.Max(1280, workingArea.Width - 80));
            int preferredHeight = Math.Min(860, Math.Max(760, workingArea.Height - 80));
            return new Size(
                Math.Min(preferredWidth, workingArea.Width),
                Math.Min(preferredHeight, workingArea.Height)
            );
        }

        private static Size GetLargeWebMinimumSize()
        {
            Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            // Same scheme with a 160-pixel margin and a 1120–1280 by 720–760 range. For 1366×728
            // this gives 1206×720, which stays below the large initial size computed for the same
            // screen.
            int preferredWidth = Math.Min(1280, Math.Max(1120, workingArea.Width - 160));
            int preferredHeight = Math.Min(760, Math.Max(720, workingArea.Height - 160));
            return new Size(
                Math.Min(preferredWidth, workingArea.Width),
                Math.Min(preferredHeight, workingArea.Height)
            );
        }

        private void LayoutHostControls()
        {
            header.SetBounds(0, 0, ClientSize.Width, 58);
            // Max(0, …) keeps the height non-negative when the client area is shorter than the
            // 58-pixel header, for example while minimized.
            contentPanel.SetBounds(0, 58, ClientSize.Width, Math.Max(0, ClientSize.Height - 58));
            // Keeps the header above the content panel in the z-order where the two would overlap.
            header.BringToFront();
        }

        private void ToggleWindowSize(Button maxButton)
        {
            if (isWindowMaximized)
            {
                // Restoring reuses the bounds saved by the previous maximize, so the two branches
                // must alternate; isWindowMaximized enforces that.
                Bounds = restoreBounds;
                isWindowMaximized = false;
                maxButton.Text = "□";
                return;
            }

            restoreBounds = Bounds;
            // Fills the working area of the screen holding the window instead of setting
            // WindowState, so a borderless form does not cover the taskbar.
            Bounds = Screen.FromHandle(Handle).WorkingArea;
            isWindowMaximized = true;
            maxButton.Text = "❐";
        }

        private static Button CreateHeaderButton(string text)
        {
            return new Button
            {
                Text = text,
                Width = text.Length >= 5 ? 98 : (text.Length > 3 ? 76 : 64),
                Height = 28,
                Top = 15,
                BackColor = Color.FromArgb(238, 246, 255),
                ForeColor = Color.FromArgb(20, 73, 170),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei UI", 9.0F, System.Drawing.FontStyle.Bold),
                Cursor = Cursors.Hand,
                FlatAppearance = { BorderColor = Color.FromArgb(205, 224, 247), MouseOverBackColor = Color.White, MouseDownBackColor = Color.FromArgb(220, 235, 255) }
            };
        }

        private static Button CreateWindowButton(string text)
        {
            return new Button
            {
                Text = text,
                Width = 32,
                Height = 28,
                Top = 15,
                BackColor = Color.FromArgb(28, 255, 255, 255),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei UI", 9.0F, System.Drawing.FontStyle.Bold),
                Cursor = Cursors.Hand,
                FlatAppearance = { BorderColor = Color.FromArgb(45, 255, 255, 255), MouseOverBackColor = Color.FromArgb(52, 255, 255, 255), MouseDownBackColor = Color.FromArgb(72, 255, 255, 255) }
            };
        }

        private void Header_Paint(object sender, PaintEventArgs e)
        {
            // Repaints the gradient over the whole client rectangle on each paint; the brush is
            // disposed right after use.
            using (LinearGradientBrush brush = new LinearGradientBrush(header.ClientRectangle, Color.FromArgb(22, 200, 208), Color.FromArgb(22, 50, 196), 12.0F))
            {
                e.Graphics.FillRectangle(brush, header.ClientRectangle);
            }
        }

        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;

        private void Header_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A double click is ignored, so the header has no double-click maximize.
                if (e.Clicks == 2)
                {
                    return;
                }

                // Releasing mouse capture and sending a non-client left-button-down on the caption
                // makes Windows run its own window-move loop, as if the title bar were dragged.
                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        private void SealHostForm_Load(object sender, EventArgs e)
        {
            LogBrowser("FormLoad target=" + (!string.IsNullOrEmpty(options.FilePath) ? options.FilePath : options.Url));
            // The auth check runs before any navigation. Answering Yes opens the page externally
            // and closes this window, while No continues and loads the page here anyway.
            if (IsDianjuMode() && !CheckDianjuAuthComponent())
            {
                DialogResult result = MessageBox.Show(
                    this,
                    "未检测到点聚“授权组件”。\r\n\r\n客户浏览器中出现的顶部黄色安装提示栏，内嵌模式无法显示，所以需要先用浏览器安装该组件。\r\n\r\n请在打开的浏览器页面中点击顶部提示栏，安装来自“北京点聚信息技术有限公司”的“授权组件”，安装完成后重新打开点聚授权。\r\n\r\n是否现在用浏览器打开安装页面？",
                    "点聚授权组件未安装",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    OpenExternalBrowser();
                    Close();
                    return;
                }
                LogBrowser("User chose to continue without installed auth component.");
            }

            // In "standard" mode the local page must exist; File.Exists is false for a null or
            // empty path, so a missing FilePath also closes the form.
            if (string.Equals(options.Mode, "standard", StringComparison.OrdinalIgnoreCase) && !File.Exists(options.FilePath))
            {
                MessageBox.Show("未找到标准印章发放页面，请检查程序文件是否完整。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
                return;
            }

            // A non-empty FilePath takes precedence over Url, matching the target used by logging
            // and OpenExternalBrowser.
            if (!string.IsNullOrEmpty(options.FilePath))
            {
                webBrowser.Navigate(options.FilePath);
                return;
            }

            webBrowser.Navigate(options.Url);
        }

        private void OpenExternalBrowser()
        {
            try
            {
                LogBrowser("OpenExternalBrowser target=" + (!string.IsNullOrEmpty(options.FilePath) ? options.FilePath : options.Url));
                // Hands the same file path or URL to Process.Start; a failure is only logged, and
                // only in "dianju" mode, so the user sees no error.
                Process.Start(!string.IsNullOrEmpty(options.FilePath) ? options.FilePath : options.Url);
            }
            catch (Exception ex)
            {
                LogBrowser("OpenExternalBrowser failed. " + ex.Message);
            }
        }

        private void AttachBrowserDiagnostics()
        {
            // Only "dianju" mode subscribes; every handler below merely logs, and LogBrowser is
            // also gated on this mode.
            if (!IsDianjuMode())
            {
                return;
            }

            webBrowser.Navigating += WebBrowser_Navigating;
            webBrowser.Navigated += WebBrowser_Navigated;
            webBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;
            webBrowser.NewWindow += WebBrowser_NewWindow;
            webBrowser.StatusTextChanged += WebBrowser_StatusTextChanged;
        }

        private bool IsDianjuMode()
        {
            return string.Equals(options.Mode, "dianju", StringComparison.OrdinalIgnoreCase);
        }

        private void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            LogBrowser("Navigating url=" + SafeUrl(e.Url) + ", targetFrame=" + e.TargetFrameName);
        }

        private void WebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            LogBrowser("Navigated url=" + SafeUrl(e.Url));
        }

        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string title = string.Empty;
            // Reading the document title can throw while the page is in an inconsistent state, so
            // a failure leaves the title empty instead of aborting the logging.
            try
            {
                if (webBrowser.Document != null)
                {
                    title = webBrowser.Document.Title;
                }
            }
            catch
            {
            }

            LogBrowser("DocumentCompleted url=" + SafeUrl(e.Url) + ", readyState=" + webBrowser.ReadyState.ToString() + ", title=" + title);
            // Runs on every DocumentCompleted, which can fire more than once per page; both steps
            // below tolerate repeats.
            AttachDocumentErrorHandler();
            InjectDianjuDiagnosticsScript();
        }

        private void WebBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            LogBrowser("NewWindow event. statusText=" + webBrowser.StatusText + ", currentUrl=" + SafeUrl(webBrowser.Url));
        }

        private void WebBrowser_StatusTextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(webBrowser.StatusText))
            {
                LogBrowser("StatusText=" + webBrowser.StatusText);
            }
        }

        private void AttachDocumentErrorHandler()
        {
            try
            {
                if (webBrowser.Document != null && webBrowser.Document.Window != null)
                {
                    // Removing before adding keeps exactly one subscription when the same window
                    // object is seen on repeated completions.
                    webBrowser.Document.Window.Error -= DocumentWindow_Error;
                    webBrowser.Document.Window.Error += DocumentWindow_Error;
                }
            }
            catch (Exception ex)
            {
                LogBrowser("Attach script error handler failed. " + ex.Message);
            }
        }

        private void DocumentWindow_Error(object sender, HtmlElementErrorEventArgs e)
        {
            LogBrowser(string.Format("ScriptError description={0}, line={1}, url={2}", e.Description, e.LineNumber, e.Url));
            // Marking the error handled stops the browser control from showing its own
            // script-error dialog; the details are kept only in the log.
            e.Handled = true;
        }

        private void LogBrowser(string message)
        {
            // Messages outside "dianju" mode are dropped, including those from the script bridge.
            if (IsDianjuMode())
            {
                HostLog.Write("[Dianju] " + message);
            }
        }

        private void InjectDianjuDiagnosticsScript()
        {
            if (!IsDianjuMode())
            {
                return;
            }

            try
            {
                // The script is evaluated with the page's eval, which needs a loaded document with
                // a window; otherwise nothing is injected.
                if (webBrowser.Document == null || webBrowser.Document.Window == null)
                {
                    return;
                }

                webBrowser.Document.InvokeScript("eval", new object[]
                {
                    BuildDianjuDiagnosticsScript()
                });
            }
            catch (Exception ex)
            {
                LogBrowser("Inject diagnostics script failed. " + ex.Message);
            }
        }

        private static string BuildDianjuDiagnosticsScript()
        {
            // The window.__sealHostDiagInstalled flag makes repeated injections no-ops. The
            // runtime hooks run immediately and again after one second so that an object loaded
            // later is wrapped too. __sealHostWrapped and __sealHostClickLogged stop double
            // wrapping and double click logging. Wrapped functions log calls, results and
            // exceptions, then rethrow. The element check is deferred with a zero timeout, and
            // window.onerror returns false so normal error handling continues.
            return @"
(function(){
  if (window.__sealHostDiagInstalled) { return; }
  window.__sealHostDiagInstalled = true;
  function log(message) {
    try { window.external.Log('[Script] ' + message); } catch(e) {}
  }
  log('diagnostics installed href=' + location.href);
  window.onerror = function(message, url, line) {
    log('window.onerror message=' + message + ', line=' + line + ', url=' + url);
    return false;
  };
  function wrapObjectMethod(obj, name, owner) {
    try {
      if (!obj || typeof obj[name] !== 'function' || obj[name].__sealHostWrapped) { return; }
      var fn = obj[name];
      obj[name] = function() {
        log('call ' + owner + '.' + name);
        try {
          var result = fn.apply(this, arguments);
          log('return ' + owner + '.' + name + ', typeof=' + typeof result + ', value=' + result);
          return result;
        } catch(e) {
          log('error ' + owner + '.' + name + ': ' + (e && (e.message || e.description || e.number) || e));
          throw e;
        }
      };
      obj[name].__sealHostWrapped = true;
      log('method wrapped ' + owner + '.' + name);
    } catch(e) {
      log('wrap method failed ' + owner + '.' + name + ': ' + (e && (e.message || e.description || e.number) || e));
    }
  }
  function installRuntimeHooks() {
    try {
      if (window.layer) {
        wrapObjectMethod(window.layer, 'load', 'layer');
        wrapObjectMethod(window.layer, 'close', 'layer');
        wrapObjectMethod(window.layer, 'msg', 'layer');
        wrapObjectMethod(window.layer, 'alert', 'layer');
      } else {
        log('layer missing');
      }
      wrapObjectMethod(window, 'alert', 'window');
      var doc = document;
      if (doc && !doc.__sealHostClickLogged) {
        var clickLogger = function(evt) {
          evt = evt || window.event;
          var target = evt.srcElement || evt.target;
          if (!target) { return; }
          var text = target.innerText || target.value || target.id || target.name || target.tagName || '';
          log('click tag=' + target.tagName + ', id=' + (target.id || '') + ', text=' + text);
        };
        if (doc.attachEvent) { doc.attachEvent('onclick', clickLogger); }
        else if (doc.addEventListener) { doc.addEventListener('click', clickLogger, true); }
        doc.__sealHostClickLogged = true;
        log('document click hook installed');
      }
    } catch(e) {
      log('installRuntimeHooks failed: ' + (e && (e.message || e.description || e.number) || e));
    }
  }
  installRuntimeHooks();
  setTimeout(installRuntimeHooks, 1000);
  function wrap(name) {
    try {
      var fn = window[name];
      if (typeof fn !== 'function') {
        log('function missing ' + name + ', typeof=' + typeof fn);
        return;
      }
      window[name] = function() {
        log('call ' + name);
        try {
          var result = fn.apply(this, arguments);
          log('return ' + name + ', typeof=' + typeof result);
          return result;
        } catch(e) {
          log('error ' + name + ': ' + (e && (e.message || e.description || e.number) || e));
          throw e;
        }
      };
      log('function wrapped ' + name);
    } catch(e) {
      log('wrap failed ' + name + ': ' + (e && (e.message || e.description || e.number) || e));
    }
  }
  wrap('repeatAuthInf');
  wrap('checkAuthByKey');
  wrap('downloadCode');
  wrap('loadP11');
  wrap('testChange');
  setTimeout(function(){
    try {
      var obj = document.getElementById('LicRegClient');
      if (!obj) {
        log('LicRegClient missing');
        return;
      }
      log('LicRegClient present tag=' + obj.tagName + ', classid=' + (obj.getAttribute('classid') || obj.getAttribute('clsid') || ''));
      var names = ['GetCardID','CardUpdate','GetCardCertInfo','GetCardLicInfo','ServerAddr','CurrUser','FlagType'];
      for (var i = 0; i < names.length; i++) {
        var item = names[i];
        try { log('LicRegClient ' + item + ' typeof=' + typeof obj[item]); }
        catch(e) { log('LicRegClient ' + item + ' check error=' + (e && (e.message || e.description || e.number) || e)); }
      }
    } catch(e) {
      log('LicRegClient inspect failed: ' + (e && (e.message || e.description || e.number) || e));
    }
  }, 0);
})();";
        }

        private static string SafeUrl(Uri url)
        {
            // A null Uri, which navigation events can carry, becomes an empty string instead of
            // throwing in ToString.
            return url == null ? string.Empty : url.ToString();
        }

        private bool CheckDianjuAuthComponent()
        {
            string detail;
            // The detail string covers both registry views, but the result comes only from the
            // 32-bit view; the 64-bit lookup is informational.
            bool registered = IsDianjuAuthComponentRegistered(out detail);
            LogBrowser("AuthComponentRegistered=" + registered.ToString() + ", detail=" + detail);
            return registered;
        }

        private static bool IsDianjuAuthComponentRegistered(out string detail)
        {
            string path32;
            bool found32 = TryGetClsidServer(RegistryView.Registry32, out path32);
            string path64;
            TryGetClsidServer(RegistryView.Registry64, out path64);

            detail = string.Format("CLSID={0}, 32={1}, 64={2}", DianjuLicRegClsid, path32, path64);
            return found32;
        }

        private static bool TryGetClsidServer(RegistryView view, out string serverPath)
        {
            // Stays "not found" when the key is absent, so the logged detail distinguishes that
            // case from an empty value or an exception message.
            serverPath = "not found";
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view))
                using (RegistryKey key = baseKey.OpenSubKey("CLSID\\" + DianjuLicRegClsid + "\\InprocServer32"))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    // A null name reads the key's default value, which holds the server path.
                    object value = key.GetValue(null);
                    serverPath = value == null ? string.Empty : value.ToString();
                    string normalizedPath = NormalizeRegistryPath(serverPath);
                    // An existing file yields true and appends its version to the detail text.
                    if (!string.IsNullOrEmpty(normalizedPath) && File.Exists(normalizedPath))
                    {
                        serverPath = normalizedPath + ", version=" + GetFileVersion(normalizedPath);
                        return true;
                    }
                    // If the file cannot be found, a non-empty registered value still counts as
                    // registered; only an empty value yields false.
                    return !string.IsNullOrEmpty(serverPath);
                }
            }
            catch (Exception ex)
            {
                serverPath = "check failed: " + ex.Message;
                return false;
            }
        }

        private static string NormalizeRegistryPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            // Strips surrounding quotes and then cuts off switches. For example,
            // "\"%SystemRoot%\\a.dll\" /s" becomes %SystemRoot%\a.dll, which is then expanded. The
            // index must be greater than 0, so a string that begins with " /" is not reduced to
            // nothing.
            path = path.Trim().Trim('"');
            int argumentIndex = path.IndexOf(" /", StringComparison.Ordinal);
            if (argumentIndex > 0)
            {
                path = path.Substring(0, argumentIndex).Trim().Trim('"');
            }

            return Environment.ExpandEnvironmentVariables(path);
        }

        private static string GetFileVersion(string path)
        {
            try
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                // An empty version resource and a failed read both report "unknown", so a version
                // problem never fails the registration check.
                return string.IsNullOrEmpty(info.FileVersion) ? "unknown" : info.FileVersion;
            }
            catch
            {
                return "unknown";
            }
        }
    }

    /// <summary>
    /// Must be COM-visible and public for the WebBrowser to expose it to script as window.external.
    /// </summary>
    [ComVisible(true)]
    public sealed class BrowserScriptBridge
    {
        private readonly Action<string> writeLog;

        public BrowserScriptBridge(Action<string> writeLog)
        {
            this.writeLog = writeLog;
        }

        public void Log(string message)
        {
            // The delegate may be null, in which case script messages are silently dropped.
            if (writeLog != null)
            {
                // A null message, for example from script passing null, is logged as an empty
                // string.
                writeLog(message ?? string.Empty);
            }
        }
    }
}
