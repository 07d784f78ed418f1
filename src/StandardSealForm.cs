using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SealWebHost
{
    internal sealed class StandardSealForm : Form
    {
        /// <summary>
        /// These two values are passed to SendMessage in Header_MouseDown so that a press on the
        /// custom header is treated by Windows as a press on a native caption bar.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;
        /// <summary>
        /// Shared by the header bounds and the content panel's top offset, so both stay in step
        /// when the header height changes.
        /// </summary>
        private const int HeaderHeight = 58;

        private readonly SealHostOptions options;
        private readonly Panel header;
        private readonly Panel contentPanel;
        private readonly Panel summaryPanel;
        private readonly Panel formPanel;
        private readonly Panel tipsPanel;
        private readonly Panel sealFrame;
        private readonly MakeSealControl sealControl;
        private readonly TextBox sealNameTextBox;
        private readonly ComboBox sealHeightComboBox;
        private readonly TextBox sealWidthTextBox;
        private readonly Button writeButton;
        private readonly Button photoButton;
        /// <summary>
        /// Tracks the custom maximise state; WindowState itself stays Normal because maximising is
        /// done by setting Bounds directly.
        /// </summary>
        private bool isWindowMaximized;
        /// <summary>
        /// Holds the window bounds captured just before maximising; ToggleWindowSize reads it only
        /// when isWindowMaximized is true.
        /// </summary>
        private Rectangle restoreBounds;

        /// <summary>
        /// Called before faking the caption message so that the mouse capture the header took on
        /// MouseDown does not block the native move loop.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        public StandardSealForm(SealHostOptions options)
        {
            this.options = options;

            Text = options.Title;
            Icon = WindowIconHelper.Load();
            // With no border there is no system caption, so the header panel supplies dragging,
            // minimise, maximise and close itself.
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(1000, 680);
            Size = new Size(1080, 720);
            BackColor = Color.FromArgb(246, 250, 255);
            Font = new Font("Microsoft YaHei UI", 9F);

            // The header is added before the content panel, and LayoutHostControls later brings it
            // to the front, keeping it above the content panel that starts at HeaderHeight.
            header = BuildHeader();
            Controls.Add(header);

            contentPanel = new Panel
            {
                BackColor = Color.FromArgb(246, 250, 255)
            };
            Controls.Add(contentPanel);

            // Only Left is recomputed for this card and the other two (by CenterPanel); their Top
            // values of 28, 126 and 544 inside the content panel are fixed.
            summaryPanel = new Panel
            {
                BackColor = Color.White,
                Size = new Size(900, 82),
                Location = new Point(0, 28)
            };
            summaryPanel.Paint += PanelBorder_Paint;
            contentPanel.Controls.Add(summaryPanel);

            var title = new Label
            {
                AutoSize = true,
                Text = "标准印章发放",
                ForeColor = Color.FromArgb(0, 58, 122),
                Font = new Font("Microsoft YaHei UI", 15F, FontStyle.Bold),
                Location = new Point(18, 14)
            };
            summaryPanel.Controls.Add(title);

            var subtitle = new Label
            {
                AutoSize = true,
                Text = "拍照制作标准印章并写入智能钥匙。请先录入印章名称，再拍照采集印模。",
                ForeColor = Color.FromArgb(91, 111, 134),
                Location = new Point(18, 48)
            };
            summaryPanel.Controls.Add(subtitle);

            formPanel = new Panel
            {
                BackColor = Color.White,
                Size = new Size(900, 390),
                Location = new Point(0, 126)
            };
            formPanel.Paint += PanelBorder_Paint;
            contentPanel.Controls.Add(formPanel);

            var sectionTitle = new Label
            {
                Text = "印章信息",
                ForeColor = Color.FromArgb(0, 58, 122),
                Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Bold),
                Location = new Point(20, 15),
                Size = new Size(150, 24)
            };
            formPanel.Controls.Add(sectionTitle);

            // The middle two dividers stop at 580 px so they do not cross the seal preview frame,
            // which starts at x 640; the outer two span the full 900 px card.
            AddDivider(formPanel, 0, 46, 900);
            AddDivider(formPanel, 0, 118, 580);
            AddDivider(formPanel, 0, 190, 580);
            AddDivider(formPanel, 0, 262, 900);

            AddFieldLabel(formPanel, "印章名称 *", 68);
            AddFieldLabel(formPanel, "印章高度", 140);
            AddFieldLabel(formPanel, "印章宽度", 212);

            sealNameTextBox = new TextBox
            {
                BorderStyle = BorderStyle.FixedSingle,
                Location = new Point(205, 75),
                Size = new Size(330, 32)
            };
            formPanel.Controls.Add(sealNameTextBox);

            sealHeightComboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(205, 147),
                Size = new Size(330, 32)
            };
            // The items are strings, so the SelectedItem assignment on the next line must also be
            // the string "42" to match an entry.
            sealHeightComboBox.Items.AddRange(new object[] { "50", "45", "42", "40", "35", "30", "25", "20", "18", "15", "10" });
            sealHeightComboBox.SelectedItem = "42";
            // The handler is attached after the default selection is set, so the initial "42" does
            // not trigger a width update before the ActiveX control exists.
            sealHeightComboBox.SelectedIndexChanged += delegate
            {
                UpdateSealWidthFromControl();
            };
            formPanel.Controls.Add(sealHeightComboBox);

            sealWidthTextBox = new TextBox
            {
                BorderStyle = BorderStyle.FixedSingle,
                Location = new Point(205, 219),
                Size = new Size(330, 32)
            };
            formPanel.Controls.Add(sealWidthTextBox);

            sealFrame = new Panel
            {
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Location = new Point(640, 76),
                Size = new Size(220, 220)
            };
            formPanel.Controls.Add(sealFrame);

            // The preview sits 9 px inside the 220 px frame, so the 200 px control is centred with
            // its 1 px border on each side.
            sealControl = new MakeSealControl
            {
                Enabled = true,
                Location = new Point(9, 9),
                Size = new Size(200, 200)
            };
            // Adding the AxHost to its parent happens between BeginInit and EndInit, so the
            // control finishes initialization only once it has a parent.
            sealControl.BeginInit();
            sealFrame.Controls.Add(sealControl);
            sealControl.EndInit();

            writeButton = CreateActionButton("写入智能钥匙", Color.FromArgb(33, 180, 108), 160);
            writeButton.Location = new Point(215, 312);
            writeButton.Click += delegate
            {
                WriteSealToKey();
            };
            formPanel.Controls.Add(writeButton);

            photoButton = CreateActionButton("拍照", Color.FromArgb(24, 88, 200), 112);
            photoButton.Location = new Point(694, 312);
            photoButton.Click += delegate
            {
                TakePhoto();
            };
            formPanel.Controls.Add(photoButton);

            tipsPanel = new Panel
            {
                BackColor = Color.White,
                Size = new Size(900, 50),
                Location = new Point(0, 544)
            };
            tipsPanel.Paint += PanelBorder_Paint;
            contentPanel.Controls.Add(tipsPanel);

            var tips = new Label
            {
                AutoSize = true,
                Text = "操作前请确认已安装湖南 CA 制章控件并插入智能钥匙。",
                ForeColor = Color.FromArgb(91, 111, 134),
                Location = new Point(14, 16)
            };
            tipsPanel.Controls.Add(tips);

            // Every resize re-runs layout; the direct call that follows sizes and centres
            // everything once before the form is first shown.
            Resize += delegate
            {
                LayoutHostControls();
            };
            LayoutHostControls();
        }

        /// <summary>
        /// Forces creation of the ActiveX control once the form loads. A missing instance or a
        /// thrown exception only produces a warning; the window stays open, and later actions fail
        /// through GetSeal.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            try
            {
                sealControl.CreateControl();
                if (sealControl.ActiveXInstance == null)
                {
                    MessageBox.Show("未检测到制章控件，请确认控件已安装。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("制章控件加载失败：" + FriendlyError(ex), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Recentres after the window is shown, in addition to the CenterScreen start position.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            CenterToScreen();
        }

        /// <summary>
        /// Builds the header panel with the title, browser button and three window buttons. The
        /// title label forwards MouseDown too, so dragging on the text also moves the window.
        /// Buttons are placed from the right edge whenever the panel resizes. At width 1080, for
        /// example, close sits at 1036, max at 998, min at 960 and the browser button at 844; at 98
        /// px wide it ends at 942, leaving 18 px before min.
        /// </summary>
        private Panel BuildHeader()
        {
            Panel result = new Panel
            {
                Location = new Point(0, 0),
                Height = HeaderHeight,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            result.Paint += Header_Paint;
            result.MouseDown += Header_MouseDown;

            Label title = new Label
            {
                AutoSize = true,
                Text = options.Title + "（控件模式）",
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                Font = new Font("Microsoft YaHei UI", 12F, FontStyle.Bold),
                Location = new Point(20, 19)
            };
            title.MouseDown += Header_MouseDown;
            result.Controls.Add(title);

            Button browser = CreateHeaderButton("浏览器打开");
            browser.Click += delegate
            {
                OpenExternalBrowser();
            };
            result.Controls.Add(browser);

            Button min = CreateWindowButton("—");
            min.Click += delegate
            {
                WindowState = FormWindowState.Minimized;
            };
            result.Controls.Add(min);

            Button max = CreateWindowButton("□");
            max.Click += delegate
            {
                ToggleWindowSize(max);
            };
            result.Controls.Add(max);

            Button close = CreateWindowButton("×");
            close.Click += delegate
            {
                Close();
            };
            result.Controls.Add(close);

            result.Resize += delegate
            {
                close.Left = result.Width - 44;
                max.Left = result.Width - 82;
                min.Left = result.Width - 120;
                browser.Left = result.Width - 236;
            };

            return result;
        }

        /// <summary>
        /// Header and content fill the client width. Content height is client height minus
        /// HeaderHeight, floored at 0; for a 1080x720 client the content is 1080x662.
        /// </summary>
        private void LayoutHostControls()
        {
            header.SetBounds(0, 0, ClientSize.Width, HeaderHeight);
            contentPanel.SetBounds(0, HeaderHeight, ClientSize.Width, Math.Max(0, ClientSize.Height - HeaderHeight));
            CenterPanel(summaryPanel);
            CenterPanel(formPanel);
            CenterPanel(tipsPanel);
            header.BringToFront();
        }

        /// <summary>
        /// Maximising uses the working area of the screen that holds the window, so the taskbar
        /// stays visible. Restoring reapplies the bounds saved on the previous maximise, and the
        /// button glyph switches between the two states.
        /// </summary>
        private void ToggleWindowSize(Button maxButton)
        {
            if (isWindowMaximized)
            {
                Bounds = restoreBounds;
                isWindowMaximized = false;
                maxButton.Text = "□";
            }
            else
            {
                restoreBounds = Bounds;
                Bounds = Screen.FromHandle(Handle).WorkingArea;
                isWindowMaximized = true;
                maxButton.Text = "❐";
            }
        }

        /// <summary>
        /// Centres a card horizontally in the content panel, but never closer than 24 px to the
        /// left edge. For example, at a client width of 1080 a 900 px card gets Left 90, and at the
        /// 1000 px minimum it gets 50.
        /// </summary>
        private void CenterPanel(Control panel)
        {
            if (panel == null)
            {
                return;
            }

            panel.Left = Math.Max(24, (contentPanel.ClientSize.Width - panel.Width) / 2);
        }

        /// <summary>
        /// Resets the control's content and then assigns "FROM_CAM" to strbmpPath, in that order.
        /// Afterwards it recomputes the width field from whatever bitmap size the control now
        /// reports. Any COM or missing-control failure is shown as a warning.
        /// </summary>
        private void TakePhoto()
        {
            try
            {
                dynamic seal = GetSeal();
                seal.RemovedCard2 = 0;
                seal.SetValue("SET_RESET_CERTSTORE", "1");
                seal.ResetContent();
                seal.strbmpPath = "FROM_CAM";
                UpdateSealWidthFromControl();
            }
            catch (Exception ex)
            {
                MessageBox.Show("拍照失败：" + FriendlyError(ex), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Trims the name and rejects an empty one before any busy state is set. From then on,
        /// SetBusy(false) in the finally block restores the buttons and cursor on every exit path,
        /// including the early return after a failed NewSealEnd.
        /// </summary>
        private void WriteSealToKey()
        {
            string sealName = sealNameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(sealName))
            {
                MessageBox.Show("请输入印章名称。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                SetBusy(true);
                dynamic seal = GetSeal();
                string keyPassword = string.Empty;
                // NewSealStart opens the seal build. The width, height and name fields are
                // assigned between it and NewSealEnd; width and height are passed as the raw field
                // text.
                seal.NewSealStart();
                seal.SetEncBmp(keyPassword);

                seal.fSealWidthMM = sealWidthTextBox.Text;
                seal.fSealHeightMM = sealHeightComboBox.Text;
                seal.strSealName = sealName;
                seal.strSealID = 1;
                seal.strCompName = "CA";
                seal.lBitCount = 8;

                // ToInt32 maps a null return to 0, so a null result is treated the same as a zero
                // result and the save step proceeds.
                int newSealEndResult = ToInt32(seal.NewSealEnd());
                if (newSealEndResult != 0)
                {
                    MessageBox.Show("载入印模失败。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Three save result codes, -200, 49 and 0, get their own messages; any other value
                // is reported with its number.
                int saveResult = ToInt32(seal.SaveSeal(2, string.Empty, 0));
                if (saveResult == -200)
                {
                    MessageBox.Show("未发现 ukey。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (saveResult == 49)
                {
                    MessageBox.Show("ukey 空间不足，无法写入印章。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (saveResult == 0)
                {
                    MessageBox.Show("写入成功。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("写入失败，错误代码：" + saveResult.ToString(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                // Whatever the save outcome, tries to delete the seal returned by GetNextSeal(0)
                // from the control. Errors here are ignored so they cannot replace the message
                // already shown.
                try
                {
                    object seq = seal.GetNextSeal(0);
                    seal.DelSeal(seq);
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("写入失败：" + FriendlyError(ex), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException carrying the not-installed message when no ActiveX
        /// instance exists. Callers catch it and display it through FriendlyError.
        /// </summary>
        private object GetSeal()
        {
            object instance = sealControl.ActiveXInstance;
            if (instance == null)
            {
                throw new InvalidOperationException("未检测到制章控件，请确认控件已安装。");
            }
            return instance;
        }

        /// <summary>
        /// Width is height * bmpWidth / bmpHeight, keeping the captured bitmap's aspect ratio. For
        /// example, height 42 with a 40x60 mm bitmap gives 63. If any of the three values is
        /// non-positive or unparsable, the field is left unchanged, and every exception, including
        /// a missing control, is swallowed.
        /// </summary>
        private void UpdateSealWidthFromControl()
        {
            try
            {
                dynamic seal = GetSeal();
                double bmpHeight = ToDouble(seal.fBmpHeightMM);
                double bmpWidth = ToDouble(seal.fBmpWidthMM);
                double height = ToDouble(sealHeightComboBox.Text);
                if (bmpHeight <= 0 || bmpWidth <= 0 || height <= 0)
                {
                    return;
                }

                double width = height * bmpWidth / bmpHeight;
                // Uses the invariant culture, so the decimal separator is always a dot. The format
                // drops trailing zeros and keeps at most 12 decimals, so 63 prints as "63", not
                // "63.0".
                sealWidthTextBox.Text = width.ToString("0.############", CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disables both action buttons together with the wait cursor, so a second write or photo
        /// cannot start while a write is running.
        /// </summary>
        private void SetBusy(bool busy)
        {
            writeButton.Enabled = !busy;
            photoButton.Enabled = !busy;
            Cursor = busy ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        /// Opens options.FilePath through the shell only when it is non-empty and exists on disk;
        /// otherwise, or on any failure, nothing happens.
        /// </summary>
        private void OpenExternalBrowser()
        {
            try
            {
                if (!string.IsNullOrEmpty(options.FilePath) && File.Exists(options.FilePath))
                {
                    System.Diagnostics.Process.Start(options.FilePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null becomes 0. Any other value goes through Convert.ToInt32, which throws on
        /// non-numeric input, and that exception is caught by the calling method's handler.
        /// </summary>
        private static int ToInt32(object value)
        {
            if (value == null)
            {
                return 0;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts via an invariant string first, so any COM return type, whether number or text,
        /// is parsed the same way. Null or unparsable input gives 0, which callers treat as an
        /// invalid dimension.
        /// </summary>
        private static double ToDouble(object value)
        {
            if (value == null)
            {
                return 0;
            }

            double parsed;
            if (double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out parsed))
            {
                return parsed;
            }
            return 0;
        }

        /// <summary>
        /// For COM errors, appends the HRESULT as eight upper-case hex digits; an ErrorCode of
        /// -2147467259, for example, prints as "（0x80004005）". Other exceptions show only their
        /// message.
        /// </summary>
        private static string FriendlyError(Exception ex)
        {
            COMException comException = ex as COMException;
            if (comException != null)
            {
                return comException.Message + "（0x" + comException.ErrorCode.ToString("X8", CultureInfo.InvariantCulture) + "）";
            }
            return ex.Message;
        }

        /// <summary>
        /// Right-aligns the label in the x range 58 to 178, nine pixels below the band's top. For
        /// top 68 this puts the label at y 77, level with the input at y 75.
        /// </summary>
        private static void AddFieldLabel(Control parent, string text, int top)
        {
            Label label = new Label
            {
                Text = text,
                ForeColor = Color.FromArgb(0, 58, 122),
                Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold),
                Location = new Point(58, top + 9),
                Size = new Size(120, 24),
                TextAlign = ContentAlignment.MiddleRight
            };
            parent.Controls.Add(label);
        }

        /// <summary>
        /// A divider is a one-pixel-high panel filled with the border colour.
        /// </summary>
        private static void AddDivider(Control parent, int left, int top, int width)
        {
            Panel divider = new Panel
            {
                BackColor = Color.FromArgb(230, 238, 248),
                Location = new Point(left, top),
                Size = new Size(width, 1)
            };
            parent.Controls.Add(divider);
        }

        /// <summary>
        /// Creates a flat button with no border, 34 px high, with white bold text on the given
        /// colour; the caller sets Location.
        /// </summary>
        private static Button CreateActionButton(string text, Color color, int width)
        {
            return new Button
            {
                Text = text,
                Width = width,
                Height = 34,
                BackColor = color,
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                FlatAppearance = { BorderSize = 0 }
            };
        }

        /// <summary>
        /// Text of five or more characters gets a 98 px width, shorter text 76 px. The header
        /// Resize handler's offsets assume the browser button's 98 px.
        /// </summary>
        private static Button CreateHeaderButton(string text)
        {
            return new Button
            {
                Text = text,
                Width = text.Length >= 5 ? 98 : 76,
                Height = 28,
                Top = 15,
                BackColor = Color.FromArgb(238, 246, 255),
                ForeColor = Color.FromArgb(20, 73, 170),
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                FlatAppearance =
                {
                    BorderColor = Color.FromArgb(205, 224, 247),
                    MouseOverBackColor = Color.White,
                    MouseDownBackColor = Color.FromArgb(220, 235, 255)
                }
            };
        }

        /// <summary>
        /// The normal, hover and pressed colours are white with alpha values of 28, 52 and 72, so
        /// the buttons get lighter as the mouse interacts over the gradient.
        /// </summary>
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
                Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Bold),
                Cursor = Cursors.Hand,
                FlatAppearance =
                {
                    BorderColor = Color.FromArgb(45, 255, 255, 255),
                    MouseOverBackColor = Color.FromArgb(52, 255, 255, 255),
                    MouseDownBackColor = Color.FromArgb(72, 255, 255, 255)
                }
            };
        }

        /// <summary>
        /// Repaints the whole header with a two-colour gradient at 12 degrees on every Paint. The
        /// brush is created and disposed per paint because the header's size can change.
        /// </summary>
        private void Header_Paint(object sender, PaintEventArgs e)
        {
            using (LinearGradientBrush brush = new LinearGradientBrush(header.ClientRectangle, Color.FromArgb(22, 200, 208), Color.FromArgb(22, 50, 196), 12F))
            {
                e.Graphics.FillRectangle(brush, header.ClientRectangle);
            }
        }

        /// <summary>
        /// Shared by the three cards through sender. The rectangle is one pixel smaller than the
        /// control because DrawRectangle's right and bottom edges would otherwise fall outside it.
        /// </summary>
        private static void PanelBorder_Paint(object sender, PaintEventArgs e)
        {
            Control control = (Control)sender;
            Rectangle rect = new Rectangle(0, 0, control.Width - 1, control.Height - 1);
            using (Pen pen = new Pen(Color.FromArgb(220, 232, 246)))
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }

        /// <summary>
        /// Only a single left press starts a move; double clicks return early. The press is handed
        /// to Windows as a caption click, so the native move loop drags the window.
        /// </summary>
        private void Header_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (e.Clicks == 2)
                {
                    return;
                }

                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        /// <summary>
        /// Binds an AxHost to a fixed class identifier. ActiveXInstance returns GetOcx(), which the
        /// form checks for null to decide whether the control is available.
        /// </summary>
        private sealed class MakeSealControl : AxHost
        {
            public MakeSealControl()
                : base("3F1A0364-AD32-4E2F-B550-14B878E2ECB1")
            {
            }

            public object ActiveXInstance
            {
                get { return GetOcx(); }
            }
        }
    }
}
