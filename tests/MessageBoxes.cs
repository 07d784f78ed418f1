using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SealWebHost.Tests
{
    /// <summary>
    /// Runs code that shows modal message boxes (Mono's MessageBox+MessageBoxForm) and answers them
    /// from a timer, collecting their texts. With closeWindows, the second tick in a row that finds
    /// no message box closes the program's open windows, so Application.Run returns.
    /// </summary>
    internal static class MessageBoxes
    {
        private static readonly FieldInfo TextField = typeof(MessageBox)
            .GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        public static List<string> Answer(DialogResult answer, Action action, bool closeWindows = false)
        {
            List<string> texts = new List<string>();
            int quietTicks = 0;
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    List<Form> open = Application.OpenForms.Cast<Form>().ToList();
                    List<Form> boxes = open.Where(form => form.GetType().DeclaringType == typeof(MessageBox)).ToList();
                    foreach (Form box in boxes)
                    {
                        texts.Add((string)TextField.GetValue(box));
                        box.DialogResult = answer;
                        box.Close();
                    }
                    quietTicks = boxes.Count == 0 ? quietTicks + 1 : 0;
                    if (closeWindows && quietTicks > 1)
                    {
                        open.ForEach(form => form.Close());
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }
    }
}
