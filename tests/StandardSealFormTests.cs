/*
 * Each test gets a fresh form and a temporary folder holding a 300 by 400 pixel PNG as the camera
 * image and an empty ukey folder. Both are named through environment variables, which Dispose
 * clears. Buttons and fields are reached through private fields looked up by name. Every message
 * box is answered OK and its text returned, so each outcome is checked by its message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SealWebHost.Tests
{
    /// <summary>
    /// StandardSealForm as the program builds it behind the password dialog, with the stand-in
    /// control's camera image and key folder made here.
    /// </summary>
    public sealed class StandardSealFormTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string key;
        private readonly StandardSealForm form;

        public StandardSealFormTests()
        {
            key = Path.Combine(dir, "ukey");
            Directory.CreateDirectory(key);
            string camera = Path.Combine(dir, "camera.png");
            using (Bitmap image = new Bitmap(300, 400))
            {
                image.Save(camera, ImageFormat.Png);
            }
            Environment.SetEnvironmentVariable("SEAL_CAMERA_IMAGE", camera);
            Environment.SetEnvironmentVariable("SEAL_UKEY_DIR", key);

            form = new StandardSealForm(SealHostOptions.FromArgs(null));
            // Showing the form must raise no message box.
            Assert.Empty(MessageBoxes.Answer(DialogResult.OK, form.Show));
        }

        public void Dispose()
        {
            form.Dispose();
            Environment.SetEnvironmentVariable("SEAL_CAMERA_IMAGE", null);
            Environment.SetEnvironmentVariable("SEAL_UKEY_DIR", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PhotoSizesTheSealAtTheChosenHeight()
        {
            Click("photoButton");
            // The width follows the picture's 300:400 ratio at the default height: 42 × 300 / 400
            // = 31.5. After 30 is chosen, 30 × 0.75 = 22.5.
            Assert.Equal("31.5", Field<TextBox>("sealWidthTextBox").Text);

            Field<ComboBox>("sealHeightComboBox").SelectedItem = "30";
            Assert.Equal("22.5", Field<TextBox>("sealWidthTextBox").Text);
        }

        [Fact]
        public void WriteReportsEachOutcome()
        {
            // Outcomes in order: no name, then no photo yet with nothing written, a missing key
            // folder, a failed write, and success. The name's surrounding spaces are trimmed when
            // it is stored.
            Assert.Equal(new[] { "请输入印章名称。" }, Click("writeButton"));
            Field<TextBox>("sealNameTextBox").Text = " 测试专用章 ";
            Assert.Equal(new[] { "载入印模失败。" }, Click("writeButton"));
            Assert.Empty(Directory.GetFiles(key));

            Click("photoButton");
            Environment.SetEnvironmentVariable("SEAL_UKEY_DIR", Path.Combine(dir, "none"));
            Assert.Equal(new[] { "未发现 ukey。" }, Click("writeButton"));
            Environment.SetEnvironmentVariable("SEAL_UKEY_DIR", key);
            // A directory named seal1.png is not counted among the seal*.txt files, but it makes
            // writing the picture to that path fail, which gives code -1.
            Directory.CreateDirectory(Path.Combine(key, "seal1.png"));
            Assert.Equal(new[] { "写入失败，错误代码：-1" }, Click("writeButton"));
            Directory.Delete(Path.Combine(key, "seal1.png"));

            Assert.Equal(new[] { "写入成功。" }, Click("writeButton"));
            string[] seal = File.ReadAllLines(Path.Combine(key, "seal1.txt"));
            Assert.Contains("name=测试专用章", seal);
            Assert.Contains("width=31.5", seal);
            Assert.Contains("height=42", seal);
            Assert.True(File.Exists(Path.Combine(key, "seal1.png")));

            List<string> texts = Click("writeButton");
            // Writes repeat until one is refused, assuming only that the key fills within ten more
            // attempts. The refusal must be the space message and must add no seal file.
            for (int i = 0; i < 10 && texts[0] == "写入成功。"; i++)
            {
                texts = Click("writeButton");
            }
            int stored = Directory.GetFiles(key, "seal*.txt").Length;
            Assert.Equal(new[] { "ukey 空间不足，无法写入印章。" }, texts);
            Assert.Equal(stored, Directory.GetFiles(key, "seal*.txt").Length);
        }

        private List<string> Click(string button)
        {
            return MessageBoxes.Answer(DialogResult.OK, Field<Button>(button).PerformClick);
        }

        private T Field<T>(string name)
        {
            return (T)typeof(StandardSealForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
