using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Valvidor.BurnIso;
using Valvidor.Controls;
using Xunit;

namespace Valvidor.Tests
{
    /// <summary>
    /// BurnIso's window driven as a user drives it, on simulated drives: the message boxes it
    /// shows are read and answered (Yes to the erase question, OK to the others).
    /// </summary>
    public class BurnIsoTests : IDisposable
    {
        private string m_dir = Path.Combine(Path.GetTempPath(), "burniso-" + Guid.NewGuid().ToString("N"));
        private BurnIsoForm m_form;
        private List<string> m_boxes = new List<string>();
        private System.Windows.Forms.Timer m_answer;

        public void Dispose()
        {
            if (m_answer != null)
                m_answer.Dispose();
            if (m_form != null)
                m_form.Dispose();
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", null);
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Starts BurnIso on the drives of setting ({0} a fresh folder) with drive E selected.
        /// </summary>
        private void Start(string setting)
        {
            Directory.CreateDirectory(m_dir);
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", setting.Replace("{0}", m_dir));
            m_form = new BurnIsoForm("");
            m_form.Show();
            Field<DriveSelector>("DeviceSelector").SelectByDriveLetter("E:");
            m_answer = MessageBoxes.Answer((caption, text) =>
            {
                m_boxes.Add(caption + ": " + text);
                return (caption == "Erase") ? DialogResult.Yes : DialogResult.OK;
            });
        }

        private T Field<T>(string name)
        {
            return (T)typeof(BurnIsoForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
        }

        /// <summary>
        /// Clicks Burn Disk with file in the box and waits until the burn thread is done.
        /// </summary>
        private string Burn(string file)
        {
            int seen = m_boxes.Count;
            Field<TextBox>("IsoFileName").Text = file;
            Field<Button>("Record").PerformClick();
            DateTime end = DateTime.Now.AddSeconds(60);
            while ((m_boxes.Count == seen || Field<Thread>("m_burner_thread") != null) && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return string.Join(" | ", m_boxes.GetRange(seen, m_boxes.Count - seen));
        }

        private string Iso(string name, int sectors)
        {
            byte[] data = new byte[sectors * 2048];
            new Random(sectors).NextBytes(data);
            string path = Path.Combine(m_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void BurnDiskWritesTheIsoToEachDiscTheEjectBrings()
        {
            Start("E=CD-R:{0}/cdr.img,CD-RW:{0}/cdrw.img,BD-R:{0}/bdr.img,DVD-RW:{0}/dvd.img");
            string iso = Iso("a.iso", 300);
            string other = Iso("b.iso", 420);
            Label status = Field<Label>("Status");
            Assert.EndsWith("CD-R, blank", status.Text);

            Assert.StartsWith("Operation Complete: The burn operation completed sucessfully", Burn(iso));
            Assert.Equal(File.ReadAllBytes(iso), File.ReadAllBytes(Path.Combine(m_dir, "cdr.img")));
            // The eject brought the next disc, and the window read it.
            Assert.EndsWith("CD-RW, blank", status.Text);

            Assert.StartsWith("Operation Complete", Burn(iso));
            Assert.EndsWith("BD-R, blank", status.Text);
            Assert.StartsWith("Operation Complete", Burn(other));
            Assert.Equal(File.ReadAllBytes(other), File.ReadAllBytes(Path.Combine(m_dir, "bdr.img")));
            Assert.EndsWith("DVD-RW, blank", status.Text);
            Assert.StartsWith("Operation Complete", Burn(other));
            Assert.EndsWith("CD-R, complete", status.Text);

            // The CD-RW holds the first image: it is erased when asked and holds the other.
            Eject();
            Assert.EndsWith("CD-RW, complete", status.Text);
            Assert.StartsWith("Erase: The disk in the drive is not erased.  Do you wish to erase the disk? | Operation Complete", Burn(other));
            Assert.Equal(File.ReadAllBytes(other), File.ReadAllBytes(Path.Combine(m_dir, "cdrw.img")));
        }

        [Fact]
        public void BurnDiskRefusesAnEmptyNameAndAnImageLargerThanTheDisc()
        {
            Start("E=CD-R:{0}/small.img:200");
            Assert.Equal("Error!: You did not select an ISO file.  Please select a valid ISO file to record to disk", Burn(""));
            string iso = Iso("a.iso", 300);
            Assert.Equal("Error!: The burn operation failed - the image selected '" + iso + "' is larger than the writable space on the disk (200 sectors)", Burn(iso));
            Assert.False(File.Exists(Path.Combine(m_dir, "small.img")));
        }

        /// <summary>
        /// Moves drive E's tray to its next disc, as a user swapping discs does.
        /// </summary>
        private void Eject()
        {
            using (Valvidor.Scsi.Device dev = new Valvidor.Scsi.Device(null))
            {
                Assert.True(dev.Open(@"\\.\E:"));
                dev.StartStopUnit(false, Valvidor.Scsi.Device.PowerControl.Active, Valvidor.Scsi.Device.StartState.Eject);
            }
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
