/*
 * Tests the shared GUI pieces. These are help text loaded from an XML file, and settings under
 * HKCU\Software\ValvidorBurn that carry over from one form instance to the next. They also cover a
 * message logged on another thread appearing in the log window, and the logging options dialog
 * changing what the log shows. ProgramForm is a base form with a LoggerWindow bound to the base's
 * memory sink, and it exposes the base's logger. The settings test deletes the registry key, so it
 * copies the key's values first and writes them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;
using Valvidor.Controls;
using Valvidor.Logging;
using Xunit;

namespace Valvidor.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// A program window as the programs build theirs: a LoggerWindow showing m_memorysink.
        /// </summary>
        private class ProgramForm : ValvidorBurnBaseForm
        {
            public LoggerWindow Log = new LoggerWindow();

            public ProgramForm()
            {
                Controls.Add(Log);
                Log.SetupColumns();
                Log.Sink = m_memorysink;
            }

            public Logger MyLogger
            {
                get { return m_logger; }
            }
        }

        /// <summary>
        /// The key under HKEY_CURRENT_USER where the settings test reads and writes.
        /// </summary>
        private const string StorePath = @"Software\ValvidorBurn";

        [Fact]
        public void HelpTextRightAfterItsTagIsFound()
        {
            // LoadHelpFile takes only a file name, so the test writes its file into the "data"
            // folder one level above the assembly's folder, which is where the file must be found.
            string dir = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(HelpTextManager).Assembly.Location)), "data");
            string file = Path.Combine(dir, "ControlsTestsHelp.xml");
            File.WriteAllText(file, "<HelpFile><HelpTag>A</HelpTag><HelpText>first</HelpText><HelpTag>B</HelpTag><HelpText> second </HelpText></HelpFile>");
            try
            {
                HelpTextManager help = new HelpTextManager();
                Assert.True(help.LoadHelpFile("ControlsTestsHelp.xml"));
                Assert.Equal("first", help.GetHelpString("A"));
                // Whitespace around the help text is trimmed.
                Assert.Equal("second", help.GetHelpString("B"));
                // A tag with no entry gives an empty string, not null.
                Assert.Equal("", help.GetHelpString("C"));
                Assert.False(help.LoadHelpFile("Missing.xml"));
                // A failed load also drops the text loaded earlier.
                Assert.Equal("", help.GetHelpString("A"));
            }
            finally
            {
                // The file is deleted even when an assertion fails, so the shared data folder
                // keeps no test file.
                File.Delete(file);
            }
        }

        [Fact]
        public void SettingsCarryOverToTheNextProgram()
        {
            Dictionary<string, object> saved = SaveStore();
            try
            {
                // Passing false means no exception is thrown if the key is missing. Starting from
                // no key means the next form can only see values that the first form stored.
                Registry.CurrentUser.DeleteSubKeyTree(StorePath, false);
                using (ProgramForm first = new ProgramForm())
                {
                    first.SetStartupString("General:DefaultDeviceName", "E:");
                    first.SetProgressBarFont(new Font("DejaVu Sans", 11F, FontStyle.Bold));
                    first.MyLogger.SetSink(UserMessage.Category.Debug, first.Log.Sink);
                    first.MyLogger.RemoveSink(UserMessage.Category.Status);
                    first.MyLogger.SetLevel(UserMessage.Category.Debug, 3);
                    // Only the logger settings need an explicit save here. The startup string and
                    // font are still there for the next form without one.
                    first.SaveLoggerSettings();
                }
                using (ProgramForm next = new ProgramForm())
                {
                    Assert.Equal("E:", next.GetStartupString("General:DefaultDeviceName", ""));
                    // A name that was never stored returns the default that the caller passes in.
                    Assert.Equal("none", next.GetStartupString("General:NeverStored", "none"));
                    Font f = next.GetProgressBarFont(SystemFonts.DefaultFont);
                    Assert.Equal(new Font("DejaVu Sans", 11F, FontStyle.Bold), f);
                    Font def = SystemFonts.DefaultFont;
                    // An author help font that was never stored returns the very default object
                    // passed in, not a copy of it.
                    Assert.Same(def, next.GetAuthorHelpFont(def));
                    Assert.True(next.MyLogger.HasSink(UserMessage.Category.Debug));
                    Assert.False(next.MyLogger.HasSink(UserMessage.Category.Status));
                    Assert.Equal(3, next.MyLogger.GetLevel(UserMessage.Category.Debug));
                }
            }
            finally
            {
                RestoreStore(saved);
            }
        }

        [Fact]
        public void AMessageLoggedOnAWorkerThreadAppearsInTheLogWindow()
        {
            using (ProgramForm form = new ProgramForm())
            {
                form.Show();
                int before = form.Log.Items.Count;
                Thread worker = new Thread(delegate ()
                {
                    form.MyLogger.LogMessage(new UserMessage(UserMessage.Category.Error, 0, "from the burner thread"));
                });
                worker.Start();
                worker.Join();
                // The list item appears only once the GUI thread pumps messages, so the test pumps
                // for up to 10 seconds or until an item is added.
                DateTime end = DateTime.Now.AddSeconds(10);
                while (form.Log.Items.Count == before && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // Sub-item 2 of a log row holds the message text.
                Assert.Equal("from the burner thread", form.Log.Items[form.Log.Items.Count - 1].SubItems[2].Text);
            }
        }

        [Fact]
        public void LoggingOptionsChangeWhatTheLogShows()
        {
            using (ProgramForm form = new ProgramForm())
            using (LoggingOptionsForm dlg = new LoggingOptionsForm())
            {
                // Every category was switched off before: the window's own sink is found.
                form.Show();
                // With every sink removed, the dialog cannot take an existing Debug sink from the
                // logger. It has to find and use the form's own window sink.
                foreach (UserMessage.Category c in ValvidorBurnBaseForm.Categories)
                    form.MyLogger.RemoveSink(c);
                dlg.MyLogger = form.MyLogger;
                CheckBox debug = dlg.Controls.OfType<CheckBox>().Single(c => c.Text == "Debug");
                Assert.False(debug.Checked);
                debug.Checked = true;
                // The level box is the combo box on the same row as the Debug check box. Index 1
                // lets level-1 messages through and holds back level-2 messages, as the assertion
                // below shows.
                dlg.Controls.OfType<ComboBox>().Single(c => c.Top == debug.Top).SelectedIndex = 1;
                // The dialog is shown first because PerformClick raises Click only on a button
                // that can be selected, and that needs a visible form.
                dlg.Show();
                ((Button)dlg.AcceptButton).PerformClick();
                Assert.Equal(DialogResult.OK, dlg.DialogResult);

                int before = form.Log.Items.Count;
                form.MyLogger.LogMessage(new UserMessage(UserMessage.Category.Debug, 1, "debug shown"));
                form.MyLogger.LogMessage(new UserMessage(UserMessage.Category.Debug, 2, "debug too detailed"));
                // Status stays switched off, so this message must not reach the log.
                form.MyLogger.LogMessage(new UserMessage(UserMessage.Category.Status, 0, "status hidden"));
                Assert.Equal(new[] { "debug shown" }, form.Log.Items.Cast<ListViewItem>().Skip(before).Select(i => i.SubItems[2].Text).ToArray());
            }
        }

        private static Dictionary<string, object> SaveStore()
        {
            // If the key does not exist, OpenSubKey returns null and an empty dictionary is saved.
            // Only the key's own values are copied, not its subkeys.
            Dictionary<string, object> values = new Dictionary<string, object>();
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(StorePath))
            {
                if (k != null)
                {
                    foreach (string name in k.GetValueNames())
                        values[name] = k.GetValue(name);
                }
            }
            return values;
        }

        private static void RestoreStore(Dictionary<string, object> values)
        {
            // The key is deleted first, so values that the test added do not survive. It is then
            // recreated even when there is nothing to restore.
            Registry.CurrentUser.DeleteSubKeyTree(StorePath, false);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(StorePath))
            {
                foreach (KeyValuePair<string, object> v in values)
                    k.SetValue(v.Key, v.Value);
            }
        }
    }
}
