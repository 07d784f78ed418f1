/*
 * Shows a level2 SealHostForm or a standard StandardSealForm and works its custom header through
 * reflection: a mouse press, the maximise button twice, then the close button, whose glyph differs
 * between the two forms.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SealWebHost.Tests
{
    public class WindowChromeTests
    {
        [Theory]
        [InlineData("level2", "✕")]
        [InlineData("standard", "×")]
        public void HeaderDragsMaximisesRestoresAndCloses(string mode, string closeText)
        {
            SealHostOptions options = SealHostOptions.FromArgs(new[] { mode });
            Form form = mode == "standard" ? (Form)new StandardSealForm(options) : new SealHostForm(options);
            form.Show();
            Panel header = (Panel)form.GetType().GetField("header", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

            // A left-button press on the header starts the window drag through user32.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(header, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 100, 20, 0) });

            // The bounds are taken after the press, so the restore is compared with wherever the
            // drag left the window.
            Rectangle bounds = form.Bounds;
            Button max = HeaderButton(header, "□");
            max.PerformClick();
            Assert.Equal(Screen.FromControl(form).WorkingArea, form.Bounds);
            // Maximising fills the screen's working area and swaps the glyph. The second click
            // restores the saved bounds exactly.
            Assert.Equal("❐", max.Text);
            max.PerformClick();
            Assert.Equal(bounds, form.Bounds);

            HeaderButton(header, closeText).PerformClick();
            Assert.True(form.IsDisposed);
        }

        private static Button HeaderButton(Panel header, string text)
        {
            return header.Controls.OfType<Button>().Single(button => button.Text == text);
        }
    }
}
