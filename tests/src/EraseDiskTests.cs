/*
 * Drives EraseDiskForm through erasing and formatting on simulated drives, reaching its private
 * controls, fields and handlers by reflection. Open sets VALVIDOR_DRIVES so drive E: holds the
 * given disc and keeps each form for Dispose; the tests then set radio buttons, check boxes and
 * combo boxes as a user would. Run stands in for Erase_Click but calls the worker directly on the
 * test thread, so its exit status can be read on the next line. OpenDrive and FormattedSize then
 * reopen the drive to check what the operation left on the disc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Valvidor.Burner;
using Valvidor.Controls;
using Valvidor.DiskImage;
using Valvidor.EraseDisk;
using Valvidor.Logging;
using Valvidor.Scsi;
using Valvidor.Utils;
using Xunit;

namespace Valvidor.Tests
{
    /// <summary>
    /// EraseDiskForm on simulated drives: the form selects drive E: as it starts, the test sets
    /// the choices as the user does and runs the form's worker as Erase_Click starts it.
    /// </summary>
    public class EraseDiskTests : IDisposable
    {
        /// <summary>
        /// Non-public instance members, used for every reflection lookup into the forms.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private string m_dir = Path.Combine(Path.GetTempPath(), "erase-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Forms made by Open, disposed when the test ends.
        /// </summary>
        private List<Form> m_forms = new List<Form>();

        public void Dispose()
        {
            foreach (Form f in m_forms)
            {
                f.Dispose();
            }
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", null);
            if (Directory.Exists(m_dir))
            {
                Directory.Delete(m_dir, true);
            }
        }

        /// <summary>
        /// The form started with drive E: holding the disc given ({0} stands for a fresh folder).
        /// </summary>
        private EraseDiskForm Open(string disc)
        {
            Directory.CreateDirectory(m_dir);
            // Set before the form is constructed, since the form selects drive E: as it starts.
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", "E=" + disc.Replace("{0}", m_dir));
            EraseDiskForm form = new EraseDiskForm();
            m_forms.Add(form);
            return form;
        }

        private static T Field<T>(EraseDiskForm form, string name)
        {
            // A name that matches no private instance field makes GetField return null, so the
            // call fails with a NullReferenceException.
            return (T)typeof(EraseDiskForm).GetField(name, Private).GetValue(form);
        }

        private static void Call(EraseDiskForm form, string name, params object[] args)
        {
            typeof(EraseDiskForm).GetMethod(name, Private).Invoke(form, args);
        }

        /// <summary>
        /// What Erase_Click does before it starts the worker (the BD-RE size from the list), then
        /// the worker itself; its result.
        /// </summary>
        private static DiskOperationError Run(EraseDiskForm form)
        {
            // Null when the list has no selection, which leaves the form's field as it was;
            // otherwise the text is parsed as a whole number.
            string size = (string)Field<ComboBox>(form, "UserDataAreaSize").SelectedItem;
            if (size != null)
            {
                typeof(EraseDiskForm).GetField("m_user_data_area_size", Private).SetValue(form, Int64.Parse(size));
            }
            // Invoked directly, not through the BackgroundWorker, so the work is finished before
            // the status is read.
            Call(form, "EraseWorker_DoWork", null, null);
            // Null means the operation succeeded.
            return Field<DiskOperationError>(form, "m_exit_status");
        }

        /// <summary>
        /// Drive E: opened anew, as the next program to use it would.
        /// </summary>
        private static Drive OpenDrive()
        {
            Device dev = new Device(new Logger());
            Assert.True(dev.Open(@"\\.\E:"));
            Drive drive = new Drive(dev);
            // Initialize reports a failure as a non-null result; the caller owns the returned
            // drive and disposes it.
            Assert.Null(drive.Initialize());
            return drive;
        }

        /// <summary>
        /// The current format capacity of the disc in E: (the descriptor type says formatted).
        /// </summary>
        private static long FormattedSize()
        {
            using (Drive drive = OpenDrive())
            {
                IList<CapacityDescriptor> caps;
                Assert.Equal(Device.CommandStatus.Success, drive.Device.ReadFormatCapacities(false, out caps));
                // The first descriptor reads FormattedMedia only for a formatted disc, so this
                // also checks that a format took place.
                Assert.Equal(CapacityDescriptor.DescriptorType.FormattedMedia, caps[0].DescType);
                return caps[0].NumberOfBlocks;
            }
        }

        [Theory]
        [InlineData("CD-RW:{0}/a.img", false, null)]
        [InlineData("CD-RW:{0}/a.img", true, null)]
        [InlineData("DVD-RW:{0}/a.img:20000", false, "Erase(Quick)")]
        [InlineData("DVD-RW:{0}/a.img:20000", true, "Erase(Full)")]
        public void ARewritableDiskHoldingDataIsErased(string disc, bool full, string logged)
        {
            Directory.CreateDirectory(m_dir);
            string image = Path.Combine(m_dir, "data.iso");
            // 400 blocks of 2048 bytes, filled from a fixed seed so each run burns the same data.
            byte[] data = new byte[400 * 2048];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(image, data);
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", "E=" + disc.Replace("{0}", m_dir));
            // The drive is opened directly to burn, so the disc already holds data when the form
            // first looks at it.
            using (Drive drive = OpenDrive())
            {
                OsFileReader reader = new OsFileReader();
                Assert.True(reader.Open(image));
                Assert.Null(new FileDiskContents(null, reader).BurnDisk(drive, null));
                reader.Close();
            }

            // Same setting and image path, so the form finds the disc just burned.
            EraseDiskForm form = Open(disc);
            // Attached on the next line to the base form's private logger, catching its Debug
            // messages for the search at the end.
            MemorySink sink = new MemorySink();
            ((Logger)typeof(ValvidorBurnBaseForm).GetField("m_logger", Private).GetValue(form)).SetSink(UserMessage.Category.Debug, sink);
            Assert.True(Field<Button>(form, "Erase").Enabled);
            Field<RadioButton>(form, full ? "Full" : "Quick").Checked = true;

            // Success, and the reopened drive must report the disc as empty.
            Assert.Null(Run(form));
            using (Drive drive = OpenDrive())
            {
                DiskInformation info;
                Assert.Equal(Device.CommandStatus.Success, drive.Device.ReadDiskInformation(out info));
                Assert.Equal(DiskInformation.DiskStatusType.Empty, info.DiskStatus);
            }
            // Only the DVD-RW cases name a logged text to look for.
            if (logged != null)
            {
                Assert.Contains(sink.Messages, m => m.Text.Contains(logged));
            }
        }

        [Fact]
        public void ABDREIsFormattedWithEachDefectChoice()
        {
            EraseDiskForm form = Open("BD-RE:{0}/bd.img:40000");
            RadioButton remove = Field<RadioButton>(form, "radioButton1");
            RadioButton keep = Field<RadioButton>(form, "radioButton2");
            RadioButton rescan = Field<RadioButton>(form, "radioButton3");
            ComboBox sizes = Field<ComboBox>(form, "UserDataAreaSize");

            // A new disc is unformatted: only a rescan formats it, and keeping its defects is
            // refused with the form's own message.
            Assert.True(rescan.Checked);
            // The disc is still unformatted after this refused run.
            Assert.False(keep.Enabled);
            keep.Checked = true;
            Assert.Contains("has not been formatted", Run(form).Message);

            // Rescan comes first because the disc is still unformatted; once it has run, the other
            // two choices find a formatted disc.
            RadioButton[] choices = { rescan, remove, keep };
            for (int i = 0; i < choices.Length; i++)
            {
                // Called so the enabled buttons match the disc as the previous run left it, which
                // the next assertion checks.
                Call(form, "InitializeSelection");
                Assert.True(choices[i].Enabled);
                choices[i].Checked = true;
                // A different size for each choice, so each check proves that run's format took
                // effect; the list needs at least three entries.
                sizes.SelectedIndex = i;
                Assert.Null(Run(form));
                Assert.Equal(Int64.Parse((string)sizes.SelectedItem), FormattedSize());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ADVDRamIsFormatted(bool certify)
        {
            EraseDiskForm form = Open("DVD-RAM:{0}/ram.img:40000");
            // For a DVD-RAM the button offers a format.
            Assert.Equal("Format", Field<Button>(form, "Erase").Text);
            Field<CheckBox>(form, "CertifyMedia").Checked = certify;

            Assert.Null(Run(form));
            // The 40000 blocks named in the drive setting.
            Assert.Equal(40000, FormattedSize());
        }

        [Fact]
        public void ClosingTheWindowMidFormatLetsTheFormatFinish()
        {
            EraseDiskForm form = Open("DVD-RAM:{0}/ram.img:40000");
            List<string> boxes = new List<string>();
            // Each message box is answered OK and its caption recorded.
            using (MessageBoxes.Answer((caption, text) => { boxes.Add(caption); return DialogResult.OK; }))
            {
                form.Show();
                // PerformClick goes through Erase_Click and starts the worker; the window is
                // closed right after.
                Field<Button>(form, "Erase").PerformClick();
                form.Close();
            }
            // Only the completion box appears and the disc ends formatted, so closing the window
            // neither stopped the format nor raised an error.
            Assert.Equal(new[] { "Operation Complete" }, boxes);
            Assert.Equal(40000, FormattedSize());
        }

        [Fact]
        public void AWorkerThatThrowsIsReportedAsAnError()
        {
            EraseDiskForm form = Open("DVD-RAM:{0}/ram.img:40000");
            List<string> boxes = new List<string>();
            using (MessageBoxes.Answer((caption, text) => { boxes.Add(caption); return DialogResult.OK; }))
            {
                // Hands the handler an error in its arguments, the way a BackgroundWorker reports
                // a worker that threw.
                Call(form, "EraseWorker_RunWorkerCompleted", null, new System.ComponentModel.RunWorkerCompletedEventArgs(null, new InvalidOperationException("no capacity"), false));
            }
            Assert.Equal(new[] { "Error!" }, boxes);
            Assert.Equal("no capacity", Field<DiskOperationError>(form, "m_exit_status").Message);
        }

        [Fact]
        public void TheDebugLogAndItsLevelAreSwitchedAndKept()
        {
            EraseDiskForm form = Open("CD-R:{0}/a.img");
            Logger logger = (Logger)typeof(ValvidorBurnBaseForm).GetField("m_logger", Private).GetValue(form);
            CheckBox show = Field<CheckBox>(form, "ShowDebugMessages");
            ComboBox level = Field<ComboBox>(form, "DebugLevel");
            // The current settings, set back at the end so the test leaves them as it found them.
            bool shown = show.Checked;
            int old = level.SelectedIndex;

            // A CD-R cannot be erased: the button stays disabled.
            Assert.False(Field<Button>(form, "Erase").Enabled);

            show.Checked = !shown;
            Assert.Equal(!shown, logger.HasSink(UserMessage.Category.Debug));
            // The choice is also stored as a startup string, "1" when shown and "0" when not.
            Assert.Equal(!shown ? "1" : "0", form.GetStartupString("Logger:DebugSink", ""));
            // The next of ten levels, wrapping 9 to 0; the list needs ten entries.
            level.SelectedIndex = (old + 1) % 10;
            Assert.Equal((old + 1) % 10, logger.GetLevel(UserMessage.Category.Debug));
            Assert.Equal(((old + 1) % 10).ToString(), form.GetStartupString("Logger:DebugLevel", ""));

            show.Checked = shown;
            level.SelectedIndex = old;
        }
    }
}
