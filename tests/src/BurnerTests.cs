/*
 * Burns a file of random bytes onto simulated drives that the VALVIDOR_DRIVES environment variable
 * sets up, then reads the written sectors back. Open points the variable at drive E:, opens it
 * through a Device and initializes a Drive. MakeImage writes seeded random files into a folder
 * that belongs to this test instance. Burn wraps a file in a one-track image for BurnDisk, and
 * AssertReadsBack compares READ(10) results with the zero-padded file. Every Drive that Open makes
 * is kept so that Dispose can release it, clear the variable and remove the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using Valvidor.Burner;
using Valvidor.Burner.CD;
using Valvidor.Logging;
using Valvidor.Scsi;
using Xunit;

namespace Valvidor.Tests
{
    /// <summary>
    /// Burns through Drive as BurnIso's RecordProc drives it, on simulated drives set up through
    /// VALVIDOR_DRIVES.
    /// </summary>
    public class BurnerTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format makes the folder unique to this instance. Open puts this folder in
        /// place of {0} in disc descriptions.
        /// </summary>
        private string m_dir = Path.Combine(Path.GetTempPath(), "burner-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds every Drive that Open created, so that Dispose can release each of them.
        /// </summary>
        private List<Drive> m_drives = new List<Drive>();

        public void Dispose()
        {
            foreach (Drive d in m_drives)
            {
                d.Dispose();
            }
            // The variable is process-wide, so it is cleared only after the drives are disposed.
            // Otherwise another test would see this instance's drive setup.
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", null);
            // The folder exists only once Open or MakeImage has created it.
            if (Directory.Exists(m_dir))
            {
                Directory.Delete(m_dir, true);
            }
        }

        /// <summary>
        /// Drive E: with the discs given ({0} stands for a fresh folder), opened and initialized
        /// as BurnIso does.
        /// </summary>
        private Drive Open(string discs)
        {
            Directory.CreateDirectory(m_dir);
            // For example, "CD-R:{0}/a.img:2000" becomes "E=CD-R:<folder>/a.img:2000". An empty
            // disc string gives "E=", which is the case that MediaThatCannotBeBurnedGiveErrors
            // uses for a drive with no usable disc.
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", "E=" + discs.Replace("{0}", m_dir));
            Device dev = new Device(new Logger());
            Assert.True(dev.Open(@"\\.\E:"));
            Drive drive = new Drive(dev);
            // The drive is added to the list before Initialize is checked, so it is still disposed
            // when that assertion fails.
            m_drives.Add(drive);
            // Initialize returns null on success and an error object otherwise.
            Assert.Null(drive.Initialize());
            return drive;
        }

        /// <summary>
        /// A file of bytes bytes, not a whole number of sectors, that differs with seed.
        /// </summary>
        private string MakeImage(string name, int bytes, int seed)
        {
            Directory.CreateDirectory(m_dir);
            byte[] data = new byte[bytes];
            // A fixed seed gives the same bytes on every run. Different seeds make each image
            // differ from the others.
            new Random(seed).NextBytes(data);
            string path = Path.Combine(m_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// RecordProc's burn: one Mode 1 data track from the file.
        /// </summary>
        private static DiskOperationError Burn(Drive drive, string file, DiskBurnOptions options)
        {
            DiskBurnImage image = new DiskBurnImage(null);
            image.AddTrack(new TrackBurnImage(TrackBurnImage.TrackType.Mode1Data, new FileDataSource(file)));
            ulong size;
            // The byte count returned here is ignored.
            // ImageOfOverTwoGigabytesCountsItsBytesOnADvdRw checks it separately.
            return drive.BurnDisk(options, image, out size);
        }

        /// <summary>
        /// The file's sectors read back from the disc with READ(10) equal the file, zero padded.
        /// </summary>
        private static unsafe void AssertReadsBack(Drive drive, string file)
        {
            byte[] expected = File.ReadAllBytes(file);
            // The length is rounded up to whole sectors, and Resize pads with zeros. For example,
            // 150000 bytes gives (150000 + 2047) / 2048 = 74 sectors, so the expected length is
            // 151552 bytes.
            Array.Resize(ref expected, (expected.Length + 2047) / 2048 * 2048);
            byte[] back = new byte[expected.Length];
            // Reads in chunks of up to 32 sectors. For 74 sectors the reads start at 0, 32 and 64,
            // and the last one reads min(32, 10) = 10 sectors.
            for (int lba = 0; lba < back.Length / 2048; lba += 32)
            {
                int n = Math.Min(32, back.Length / 2048 - lba);
                // The buffer is pinned so that the pointer passed to Read stays valid during the
                // call.
                fixed (byte* p = &back[lba * 2048])
                {
                    Assert.Equal(Device.CommandStatus.Success, drive.Device.Read(lba, n, (IntPtr)p, n * 2048));
                }
            }
            Assert.Equal(expected, back);
        }

        /// <summary>
        /// Rewritable media are burned twice, so the second pass writes onto a disc that already
        /// holds data. Track-at-once is tried only on CD-R, because it needs CD burn options. The
        /// number after the image file is the disc's capacity in sectors.
        /// </summary>
        [Theory]
        [InlineData("CD-R:{0}/a.img:2000", false, 1)]
        [InlineData("CD-R:{0}/a.img:2000", true, 1)]
        [InlineData("DVD-RW:{0}/a.img:4000", false, 2)]
        [InlineData("DVD+R:{0}/a.img:4000", false, 1)]
        [InlineData("DVD+RW:{0}/a.img:4000", false, 2)]
        [InlineData("DVD-RAM:{0}/a.img:4000", false, 2)]
        [InlineData("BD-R:{0}/a.img:4000", false, 1)]
        [InlineData("BD-RE:{0}/a.img:4000", false, 2)]
        public void BurnedImageReadsBackFromTheDisc(string disc, bool trackAtOnce, int burns)
        {
            Drive drive = Open(disc);
            for (int i = 0; i < burns; i++)
            {
                // The images are 150000 and 190000 bytes, at most 93 sectors, which is well under
                // the 2000 or 4000 sectors available. Neither size is a whole number of sectors.
                string file = MakeImage("image" + i + ".iso", 150000 + 40000 * i, i);
                // Initialize runs again before each pass so that the drive sees the disc state
                // left by the previous burn.
                Assert.Null(drive.Initialize());
                Assert.True(drive.IsBurnSupported);
                Assert.True(new FileInfo(file).Length / 2048 < drive.WritableCapacityInSectors);
                DiskBurnOptions options = drive.GetDefaultBurnOptions();
                // This cast holds only for the CD-R rows, the only rows that set trackAtOnce.
                if (trackAtOnce)
                {
                    ((CDR_RWDiskBurnOptions)options).Type = CDR_RWDiskBurnOptions.BurnType.TrackAtOnce;
                }
                List<ProgressChangedEventArgs> progress = new List<ProgressChangedEventArgs>();
                // Each pass subscribes a new handler with its own list. Handlers from earlier
                // passes still fire, but they add to their own lists, not this one.
                drive.ProgressChanged += delegate(object sender, ProgressChangedEventArgs args) { progress.Add(args); };

                Assert.Null(Burn(drive, file, options));
                AssertReadsBack(drive, file);
                // The last progress report must say 100 percent and carry a ProgressText as its
                // state.
                Assert.Equal(100, progress[progress.Count - 1].ProgressPercentage);
                Assert.IsType<ProgressText>(progress[progress.Count - 1].UserState);
                Assert.NotNull(drive.BurnSpeed);
            }
        }

        [Fact]
        public void ImageOfOverTwoGigabytesCountsItsBytesOnADvdRw()
        {
            // The disc description gives no sector count after the image file.
            Drive drive = Open("DVD-RW:{0}/a.img");
            string file = Path.Combine(m_dir, "big.iso");
            using (FileStream fs = File.Create(file))
            {
                // SetLength makes a file of 1,050,000 sectors, which is 2,150,400,000 bytes. That
                // is more than int.MaxValue (2,147,483,647), so the reported size is correct only
                // if the bytes are counted in 64 bits.
                fs.SetLength(1050000L * 2048);
            }
            DiskBurnImage image = new DiskBurnImage(null);
            image.AddTrack(new TrackBurnImage(TrackBurnImage.TrackType.Mode1Data, new FileDataSource(file)));
            ulong size;
            Assert.Null(drive.BurnDisk(drive.GetDefaultBurnOptions(), image, out size));
            Assert.Equal(1050000UL * 2048, size);
        }

        [Fact]
        public void CdRwIsErasedAndBurnedAgain()
        {
            Drive drive = Open("CD-RW:{0}/a.img:2000");
            // The first burn leaves the CD-RW not blank, which is why the default options now ask
            // to erase first.
            Assert.Null(Burn(drive, MakeImage("first.iso", 300000, 1), drive.GetDefaultBurnOptions()));
            Assert.Null(drive.Initialize());
            Assert.True(drive.IsBurnSupported && drive.IsEraseSupported);
            Assert.True(((CDR_RWDiskBurnOptions)drive.GetDefaultBurnOptions()).EraseFirst);

            // RecordProc erases a disc that is not blank before it burns.
            Assert.Null(drive.Erase(Drive.EraseType.Quick));
            DiskInformation di;
            // The command's status is not checked here. Only the disc status matters, and it must
            // be Empty after the quick erase.
            drive.Device.ReadDiskInformation(out di);
            Assert.Equal(DiskInformation.DiskStatusType.Empty, di.DiskStatus);
            string second = MakeImage("second.iso", 100000, 2);
            Assert.Null(Burn(drive, second, drive.GetDefaultBurnOptions()));
            AssertReadsBack(drive, second);
        }

        [Fact]
        public void FileLargerThanTheDiscIsRefused()
        {
            // The disc holds 200 sectors and the file is 250 sectors, so the session cannot fit.
            Drive drive = Open("CD-R:{0}/a.img:200");
            string file = MakeImage("big.iso", 250 * 2048, 3);

            // RecordProc compares the file with the writable capacity; the drive itself refuses
            // the cue sheet of a session that does not fit.
            Assert.Equal(200, drive.WritableCapacityInSectors);
            // The refusal comes back from the drive as a ScsiDeviceError with sense data, not as a
            // BurnerError from the burner's own checks.
            ScsiDeviceError error = Assert.IsType<ScsiDeviceError>(Burn(drive, file, drive.GetDefaultBurnOptions()));
            Assert.Equal(0x26, error.ASC);
        }

        [Theory]
        [InlineData("CD-ROM:{0}/pressed.iso")]
        [InlineData("")]
        public void MediaThatCannotBeBurnedGiveErrors(string disc)
        {
            // The pressed image is made before Open because the CD-ROM description names it as the
            // disc's content. In the empty-drive case it goes unused.
            string pressed = MakeImage("pressed.iso", 100000, 4);
            Drive drive = Open(disc);
            string file = MakeImage("image.iso", 50000, 5);

            Assert.False(drive.IsBurnSupported);
            Assert.False(drive.IsEraseSupported);
            Assert.IsType<BurnerError>(Burn(drive, file, drive.GetDefaultBurnOptions()));
            Assert.IsType<BurnerError>(drive.Erase(Drive.EraseType.Quick));
            // Only the CD-ROM case has a disc to read back. An empty drive has no default options
            // and a capacity of zero.
            if (disc.Length > 0)
            {
                AssertReadsBack(drive, pressed);
            }
            else
            {
                Assert.Null(drive.GetDefaultBurnOptions());
                Assert.Equal(0, drive.WritableCapacityInSectors);
            }
        }

        /// <summary>
        /// A source that fails while the burn runs.
        /// </summary>
        private class FailingSource : DataSource
        {
            /// <summary>
            /// Claims 100 sectors, but SendData throws after sending only one buffer.
            /// </summary>
            public override long SectorCount
            {
                get { return 100; }
            }

            public override string Name
            {
                get { return "failing"; }
            }

            /// <summary>
            /// One 16-byte buffer reaches the device before the exception, so the failure happens
            /// while the burn is already sending data.
            /// </summary>
            public override long SendData(WriteBufferPool pool, long start_sector, int sector_size, long lba)
            {
                WriteBuffer w = pool.GetFreeBuffer();
                w.Zero();
                w.DataSize = 16;
                w.SectorSize = sector_size;
                w.LogicalBlockAddress = lba;
                pool.SendBufferToDevice(w);
                throw new IOException("the network share went away");
            }
        }

        [Fact]
        public void FailingSourceEndsTheBurnWithItsError()
        {
            Drive drive = Open("DVD+RW:{0}/a.img:4000");
            DiskBurnImage image = new DiskBurnImage(null);
            image.AddTrack(new TrackBurnImage(TrackBurnImage.TrackType.Mode1Data, new FailingSource()));
            ulong size;
            DiskOperationError error = drive.BurnDisk(drive.GetDefaultBurnOptions(), image, out size);
            // The error type is checked by its name only. Its message must be the exception's own
            // text.
            Assert.Equal("DataGeneratorExceptionError", error.GetType().Name);
            Assert.Equal("the network share went away", error.Message);
        }
    }
}
