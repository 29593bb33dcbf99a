/*
 * Drives AuthorForm through reflection on its private members. The tests cover the help text and
 * colours shown while a task button is hovered, finding a program file beside the assembly, and
 * dropping a program from the process map when it exits. The last test swaps in a map that records
 * which thread removed an entry. It then pumps messages until the map is empty, so the removal
 * must happen on the test thread, which owns the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Valvidor.Author;
using Valvidor.Controls;
using Xunit;

namespace Valvidor.Tests
{
    public class AuthorTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// The form's map of running programs, noting the thread that removes an entry.
        /// </summary>
        private class ProcessMap : Dictionary<string, Process>, IDictionary<string, Process>
        {
            public int RemovedOn;

            /// <summary>
            /// This explicit reimplementation is reached only through IDictionary&lt;string,
            /// Process&gt;; a direct Dictionary.Remove call would bypass it and leave RemovedOn at
            /// 0.
            /// </summary>
            bool IDictionary<string, Process>.Remove(string key)
            {
                RemovedOn = Thread.CurrentThread.ManagedThreadId;
                return Remove(key);
            }
        }

        [Fact]
        public void HoveringATaskButtonShowsItsHelpText()
        {
            using (AuthorForm form = new AuthorForm())
            {
                TextBox help = (TextBox)typeof(AuthorForm).GetField("HelpText", Private).GetValue(form);
                TaskButton burn = (TaskButton)typeof(AuthorForm).GetField("BurnCDIsoTask", Private).GetValue(form);
                // OnMouseEnter and OnMouseLeave are protected on Control, so the hover is
                // simulated by calling them through reflection.
                MethodInfo enter = typeof(Control).GetMethod("OnMouseEnter", Private);
                MethodInfo leave = typeof(Control).GetMethod("OnMouseLeave", Private);

                enter.Invoke(burn, new object[] { EventArgs.Empty });
                Assert.Equal("Burn an ISO image file to a CD, DVD or Blu-ray disc.", help.Text);
                Assert.True(burn.DrawInColor);
                Assert.Equal(Color.Yellow, burn.BuddyControl.ForeColor);
                leave.Invoke(burn, new object[] { EventArgs.Empty });
                Assert.Equal("", help.Text);
                Assert.False(burn.DrawInColor);

                IList<TaskButton> buttons = (IList<TaskButton>)typeof(AuthorForm).GetField("m_buttons", Private).GetValue(form);
                // The form keeps 16 task buttons, and each must show some help text and have both
                // images.
                Assert.Equal(16, buttons.Count);
                foreach (TaskButton button in buttons)
                {
                    enter.Invoke(button, new object[] { EventArgs.Empty });
                    Assert.NotEqual("", help.Text);
                    Assert.NotNull(button.EnabledButtonImage);
                    Assert.NotNull(button.DisabledButtonImage);
                }
            }
        }

        [Fact]
        public void AProgramIsFoundBesideAuthor()
        {
            string dir = Path.GetDirectoryName(typeof(AuthorForm).Assembly.Location);
            string sibling = Path.Combine(dir, "Valvidor.AuthorTestsSibling.exe");
            // An empty file is enough here, because the lookup is only expected to return its
            // path.
            File.WriteAllText(sibling, "");
            try
            {
                using (AuthorForm form = new AuthorForm())
                {
                    MethodInfo lookup = typeof(AuthorForm).GetMethod("GetProgramPath", Private);
                    Assert.Equal(sibling, lookup.Invoke(form, new object[] { "Valvidor.AuthorTestsSibling.exe" }));
                    // A program that is not present gives a path that names no existing file.
                    Assert.False(File.Exists((string)lookup.Invoke(form, new object[] { "Valvidor.NotBuilt.exe" })));
                }
            }
            finally
            {
                File.Delete(sibling);
            }
        }

        [Fact]
        public void AProgramThatExitsIsForgottenOnTheWindowsThread()
        {
            using (AuthorForm form = new AuthorForm())
            {
                ProcessMap map = new ProcessMap();
                // The map is swapped in before Show, so every entry the form adds or removes goes
                // through ProcessMap.
                typeof(AuthorForm).GetField("m_processes", Private).SetValue(form, map);
                form.Show();
                MethodInfo run = typeof(AuthorForm).GetMethod("RunProgram", Private, null, new[] { typeof(string) }, null);
                run.Invoke(form, new object[] { "DvdInfo.exe" });
                // Messages are pumped for up to 20 seconds so that work the form sends to its own
                // thread can run.
                DateTime end = DateTime.Now.AddSeconds(20);
                while (map.Count > 0 && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Empty(map);
                // The form was created on this thread, so a removal on it shows that the exit
                // notice was handed to the form's thread.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, map.RemovedOn);
            }
        }
    }
}
