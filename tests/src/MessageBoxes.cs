using System;
using System.Reflection;
using System.Windows.Forms;

namespace Valvidor.Tests
{
    /// <summary>
    /// Answers message boxes as a user does: every 50 ms the box showing, if any, is handed to
    /// answer with its caption and text and closed with the result answer gives.
    /// </summary>
    internal static class MessageBoxes
    {
        internal static Timer Answer(Func<string, string, DialogResult> answer)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    // Mono's message box keeps its text in this field.
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null && f.Visible)
                    {
                        f.DialogResult = answer(f.Text, (string)text.GetValue(f));
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }
    }
}
