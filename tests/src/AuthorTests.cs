using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Valvidor.Author;
using Valvidor.Controls;
using Xunit;

namespace Valvidor.Tests
{
    public class AuthorTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        [Fact]
        public void HoveringATaskButtonShowsItsHelpText()
        {
            using (AuthorForm form = new AuthorForm())
            {
                TextBox help = (TextBox)typeof(AuthorForm).GetField("HelpText", Private).GetValue(form);
                TaskButton burn = (TaskButton)typeof(AuthorForm).GetField("BurnCDIsoTask", Private).GetValue(form);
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
            File.WriteAllText(sibling, "");
            try
            {
                using (AuthorForm form = new AuthorForm())
                {
                    MethodInfo lookup = typeof(AuthorForm).GetMethod("GetProgramPath", Private);
                    Assert.Equal(sibling, lookup.Invoke(form, new object[] { "Valvidor.AuthorTestsSibling.exe" }));
                    Assert.False(File.Exists((string)lookup.Invoke(form, new object[] { "Valvidor.NotBuilt.exe" })));
                }
            }
            finally
            {
                File.Delete(sibling);
            }
        }
    }
}
