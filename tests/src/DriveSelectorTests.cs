/*
 * Exercises DriveSelector and the base burn form against simulated drives named in the
 * VALVIDOR_DRIVES environment variable. Each test fills that variable through Drives, which puts a
 * fresh temporary folder in place of {0} and scans, and Dispose clears the variable and deletes
 * the folder. UserSelector records each selection event as text, and MediaForm records each media
 * call with the thread it ran on, so the tests compare whole sequences at once. Eject sends an
 * eject command from a separate thread to check that the notification reaches the window's own
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Valvidor.Controls;
using Valvidor.Scsi;
using Xunit;

namespace Valvidor.Tests
{
    /// <summary>
    /// DriveSelector's list and selection events, and the base form's media-change calls, on
    /// simulated drives.
    /// </summary>
    public class DriveSelectorTests : IDisposable
    {
        /// <summary>
        /// The list as the user works it: opening and closing it.
        /// </summary>
        private class UserSelector : DriveSelector
        {
            /// <summary>
            /// One entry per event, in order: "begin", "canceled", or "changed" followed by the
            /// letter selected when the event fired.
            /// </summary>
            public List<string> Seen = new List<string>();

            public UserSelector()
            {
                BeginSelection += delegate { Seen.Add("begin"); };
                SelectionChanged += delegate { Seen.Add("changed " + SelectedDevice.DeviceLetter); };
                SelectionCanceled += delegate { Seen.Add("canceled"); };
            }

            /// <summary>
            /// Calls the protected handler a real drop-down raises, so the selector sees the list
            /// open without mouse input; Close does the same for the list closing.
            /// </summary>
            public void Open()
            {
                OnDropDown(EventArgs.Empty);
            }

            public void Close()
            {
                OnDropDownClosed(EventArgs.Empty);
            }
        }

        private class MediaForm : ValvidorBurnBaseForm
        {
            public List<string> Calls = new List<string>();

            protected override void OnMediaRemoved()
            {
                // The thread id lets the test check which thread the form was notified on.
                Calls.Add("removed " + Thread.CurrentThread.ManagedThreadId);
            }

            protected override void OnMediaArrived()
            {
                Calls.Add("arrived " + Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// A unique folder per test instance, so image files of different runs do not collide; it
        /// is created only when Drives runs.
        /// </summary>
        private string m_dir = Path.Combine(Path.GetTempPath(), "selector-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Cleared so this test's drives do not carry over into later tests in the same
            // process.
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", null);
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        private DeviceManager Drives(string setting)
        {
            Directory.CreateDirectory(m_dir);
            // {0} becomes the test folder, so every image path in the setting lands inside it.
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", setting.Replace("{0}", m_dir));
            // Built after the variable is set, since the scan is what picks up the simulated
            // drives.
            DeviceManager mgr = new DeviceManager(null);
            mgr.ScanForDevices();
            return mgr;
        }

        [Fact]
        public void SelectionEventsFollowTheUsersChoice()
        {
            using (UserSelector sel = new UserSelector())
            {
                // Setting Manager fills the list and selects E: without adding any entry to Seen,
                // as the expected sequence below starts with the first SelectByDriveLetter.
                sel.Manager = Drives("E=CD-R:{0}/a.img;F=DVD-RW:{0}/b.img");
                Assert.Equal(new[] { "E: VALVIDOR SIMULATED MMC", "F: VALVIDOR SIMULATED MMC" }, new[] { sel.Items[0], sel.Items[1] });
                Assert.Equal("E:", sel.SelectedDevice.DeviceLetter);
                Assert.False(sel.IsImageSelected);

                // The steps below are two selections by letter, an open with a new choice, an open
                // with none, a change with the list closed, and a rebuild; the expected sequence
                // ties each to its events.
                sel.SelectByDriveLetter("F:");
                sel.SelectByDriveLetter("Z:");
                sel.Open();
                sel.SelectedIndex = 0;
                sel.Close();
                sel.Open();
                sel.Close();
                sel.SelectedIndex = 1;
                // Rebuilding the list adds no event and puts the selection back on the first
                // drive, E:.
                sel.InitializeDeviceList(false, null);
                Assert.Equal(new[] { "changed F:", "changed F:", "begin", "changed E:", "begin", "canceled", "changed F:" }, sel.Seen.ToArray());
                Assert.Equal("E:", sel.SelectedDevice.DeviceLetter);
            }
        }

        [Fact]
        public void TheImageEntryLeadsTheListWhenIncluded()
        {
            using (UserSelector sel = new UserSelector())
            {
                // Both image flags are set before Manager, so the list is built with the image
                // entry already chosen.
                sel.IsImageIncluded = true;
                sel.IsImageSelected = true;
                sel.Manager = Drives("E=CD-R:{0}/a.img");
                Assert.Equal(2, sel.Items.Count);
                Assert.True(sel.IsImageSelected);
                // SelectedDevice stays non-null even while the image entry is chosen.
                Assert.NotNull(sel.SelectedDevice);
                // Choosing the drive clears the image flag and raises exactly one change.
                sel.SelectByDriveLetter("E:");
                Assert.False(sel.IsImageSelected);
                Assert.Equal(new[] { "changed E:" }, sel.Seen.ToArray());
            }
        }

        [Fact]
        public void AnEjectReachesTheWindowOnItsOwnThread()
        {
            // Drive E: is given two discs separated by a comma; one eject is expected to report a
            // removal and then an arrival.
            Drives("E=CD-R:{0}/a.img,DVD-RW:{0}/b.img");
            MediaForm form = new MediaForm();
            form.Show();
            Eject("E:");
            // Pumps messages for up to ten seconds, so calls posted to this thread can run before
            // the check.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (form.Calls.Count < 2 && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Both entries must carry this thread's id, not that of the worker that sent the
            // eject.
            int ui = Thread.CurrentThread.ManagedThreadId;
            Assert.Equal(new[] { "removed " + ui, "arrived " + ui }, form.Calls.ToArray());

            // A disposed window hears no more.
            form.Dispose();
            Eject("E:");
            Application.DoEvents();
            Assert.Equal(2, form.Calls.Count);
        }

        private static void Eject(string letter)
        {
            // Starts as a failure, so the assertion also fails when the device cannot be opened.
            Device.CommandStatus cs = Device.CommandStatus.IoctlFailed;
            Thread worker = new Thread(delegate ()
            {
                using (Device dev = new Device(null))
                {
                    if (dev.Open(@"\\.\" + letter))
                        cs = dev.StartStopUnit(false, Device.PowerControl.Active, Device.StartState.Eject);
                }
            });
            worker.Start();
            // Joined before the check, so cs holds the worker's final status.
            worker.Join();
            Assert.Equal(Device.CommandStatus.Success, cs);
        }
    }
}
