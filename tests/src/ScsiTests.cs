/*
 * Tests Device and DeviceManager against simulated drives described by the VALVIDOR_DRIVES
 * environment variable, with each disc held in image files under a temporary folder for each
 * instance. Open sets the variable, scans for devices and opens the drive with the wanted letter.
 * Helpers pin managed arrays for Write and Read, set the write parameters mode page, write a track
 * at the next writable address, and poll until the drive is ready. The tests check disc status,
 * profiles, image file contents, sense codes, closing, blanking, formatting, eject events and a
 * CD-Text lead-in. Dispose clears the variable and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Valvidor.Scsi;
using Xunit;

namespace Valvidor.Tests
{
    /// <summary>
    /// Device and DeviceManager on simulated drives set up through VALVIDOR_DRIVES.
    /// </summary>
    public class ScsiTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and image
        /// files.
        /// </summary>
        private string m_dir = Path.Combine(Path.GetTempPath(), "scsi-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Clearing the variable keeps one test's drive setting from reaching the next test.
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", null);
            if (Directory.Exists(m_dir))
            {
                Directory.Delete(m_dir, true);
            }
        }

        /// <summary>
        /// Sets the drives, with {0} standing for a fresh temporary folder, and opens letter.
        /// </summary>
        private Device Open(string setting, string letter)
        {
            // The folder is created before the setting is applied, so the image paths in the
            // setting name a folder that exists.
            Directory.CreateDirectory(m_dir);
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", setting.Replace("{0}", m_dir));
            DeviceManager mgr = new DeviceManager(null);
            mgr.ScanForDevices();
            // First throws when no drive has that letter, which fails the test.
            DeviceInfo info = mgr.DevicesFound.First(i => i.DeviceLetter == letter);
            Device dev = new Device(null);
            Assert.True(dev.Open(info.DeviceName));
            return dev;
        }

        /// <summary>
        /// fixed pins the array so its address stays valid during the call. count is in blocks, and
        /// the last argument is the length in bytes.
        /// </summary>
        private static unsafe Device.CommandStatus Write(Device dev, int lba, int count, byte[] data)
        {
            fixed (byte* p = data)
            {
                return dev.Write(lba, count, (IntPtr)p, data.Length);
            }
        }

        private static unsafe Device.CommandStatus Read(Device dev, int lba, byte[] data, bool cd)
        {
            fixed (byte* p = data)
            {
                // The block count comes from the buffer size: 2352 bytes a block for a raw CD read
                // and 2048 for a data read. A buffer of 25*2352 bytes therefore reads 25 blocks.
                return cd ? dev.ReadCd(lba, data.Length / 2352, (IntPtr)p, data.Length) : dev.Read(lba, data.Length / 2048, (IntPtr)p, data.Length);
            }
        }

        private static byte[] Pattern(int length)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // i/2048 adds the block index, so the same offset in different blocks holds
                // different bytes, and a block read from the wrong address fails the comparison.
                // For example, byte 0 of block 0 is 0, while byte 0 of block 1 is (14336 + 1) mod
                // 256 = 1.
                b[i] = (byte)(i * 7 + i / 2048);
            }
            return b;
        }

        private static void SetWriteParameters(Device dev, WriteParameterModePage.WriteTypeType type, WriteParameterModePage.TrackModeType mode)
        {
            ModeTable mt;
            // The current page is read, changed and selected back, so any fields not set here keep
            // the drive's values.
            Assert.Equal(Device.CommandStatus.Success, dev.ModeSense(Device.PageControl.Current, (byte)ModePage.ModePageType.WriteParameters, out mt));
            WriteParameterModePage wp = (WriteParameterModePage)mt.Pages[0];
            wp.WriteType = type;
            wp.TrackMode = mode;
            // Data tracks get Mode 1 blocks, and every other track mode used here is written as
            // raw audio.
            wp.DataBlockType = (mode == WriteParameterModePage.TrackModeType.DataTrack) ? WriteParameterModePage.DataBlockTypeType.Mode_1 : WriteParameterModePage.DataBlockTypeType.Audio_RawData;
            wp.MultiSession = WriteParameterModePage.MultiSessionType.Final;
            Assert.Equal(Device.CommandStatus.Success, dev.ModeSelect(false, mt));
        }

        /// <summary>
        /// Writes data as a track at once data track at the next writable address, 32 blocks a
        /// command.
        /// </summary>
        private static void WriteTrack(Device dev, byte[] data)
        {
            SetWriteParameters(dev, WriteParameterModePage.WriteTypeType.TrackAtOnce, WriteParameterModePage.TrackModeType.DataTrack);
            TrackInformation ti;
            // Track number 0xff asks for the incomplete track. NWA_V says its next writable
            // address is valid, and the writes start there.
            Assert.Equal(Device.CommandStatus.Success, dev.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 0xff, out ti));
            Assert.True(ti.NWA_V);
            for (int i = 0; i < data.Length / 2048; i += 32)
            {
                // The last command takes the remainder, so 300 blocks go as nine commands of 32
                // blocks and one of 12.
                int n = Math.Min(32, data.Length / 2048 - i);
                Assert.Equal(Device.CommandStatus.Success, Write(dev, ti.NextWritableAddress + i, n, data.Skip(i * 2048).Take(n * 2048).ToArray()));
            }
        }

        /// <summary>
        /// Polls TEST UNIT READY until the drive is ready; returns the progress values seen.
        /// </summary>
        private static List<int> WaitReady(Device dev)
        {
            List<int> progress = new List<int>();
            bool ready;
            // The loop polls at most 20 times, and a drive still busy after that fails the test.
            for (int i = 0; i < 20; i++)
            {
                dev.TestUnitReady(out ready);
                if (ready)
                {
                    return progress;
                }
                // While the drive is not ready, the ASC must be 04h, and each poll's progress
                // value is recorded so callers can check that progress was reported.
                Assert.Equal(0x04, dev.GetSenseAsc());
                progress.Add(dev.GetSenseProgress());
            }
            throw new Exception("the drive stays busy");
        }

        [Fact]
        public void BlankCdRReadsAsEmpty()
        {
            // Drive F is configured too, but only E is opened, so the scan must tell the two apart
            // by letter.
            Device dev = Open("E=CD-R:{0}/a.img:20000;F=BD-RE:{0}/b.img", "E:");
            DiskInformation di;
            Assert.Equal(Device.CommandStatus.Success, dev.ReadDiskInformation(out di));
            Assert.Equal(DiskInformation.DiskStatusType.Empty, di.DiskStatus);
            Assert.Equal(DiskInformation.SessionStateType.Empty, di.SessionState);
            Assert.Equal(1, di.FirstTrackInLastSession);
            Assert.Equal(-11634, di.LastSessionLeadInStartAddress.LogicalBlockAddress);
            // The 20000 given as the image size in the setting shows up as the last possible
            // lead-out.
            Assert.Equal(20000, di.LastPossibleLeadoutStartAddress.SectorCount);
            ushort profile;
            IList<Feature> features;
            Assert.Equal(Device.CommandStatus.Success, dev.GetConfiguration(Device.GetConfigurationType.OneFeature, (ushort)Feature.FeatureType.SessionAtOnce, out profile, out features));
            // The test expects profile 0009h, the CD-R profile, with Session At Once current and
            // BurnProof set.
            Assert.Equal(0x0009, profile);
            Assert.True(features[0].Current && features[0].BurnProof);
        }

        [Fact]
        public void WrittenDataReadsBackFromTheImageFile()
        {
            Device dev = Open("E=CD-R:{0}/a.img:20000", "E:");
            byte[] data = Pattern(32 * 2048);
            WriteTrack(dev, data);
            byte[] back = new byte[data.Length];
            // Reading from block 0 shows that the track began at address 0. The image file must
            // hold exactly the written bytes and nothing more.
            Assert.Equal(Device.CommandStatus.Success, Read(dev, 0, back, false));
            Assert.Equal(data, back);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(m_dir, "a.img")));
        }

        [Fact]
        public void WritingAwayFromTheNextWritableAddressFails()
        {
            Device dev = Open("E=DVD+R:{0}/a.img:20000", "E:");
            byte[] data = Pattern(16 * 2048);
            // Block 16 is not the blank disc's next writable address, so the write is refused with
            // sense key 05h and ASC 21h.
            Assert.Equal(Device.CommandStatus.CheckCondition, Write(dev, 16, 16, data));
            Assert.Equal(0x05, dev.GetSenseKey());
            Assert.Equal(0x21, dev.GetSenseAsc());
        }

        [Fact]
        public void ClosingTrackAndSessionFinalizesTheDiscForALaterRun()
        {
            Device dev = Open("E=CD-R:{0}/a.img:20000", "E:");
            WriteTrack(dev, Pattern(300 * 2048));
            Assert.Equal(Device.CommandStatus.Success, dev.CloseTrackSession(false, Device.CloseTrackSessionType.CloseTrack, 1));
            Assert.Equal(Device.CommandStatus.Success, dev.CloseTrackSession(false, Device.CloseTrackSessionType.CloseSession, 0));

            // Another drive object reads the same disc from its files, as a later run would.
            Device later = Open("G=CD-R:{0}/a.img:20000", "G:");
            DiskInformation di;
            Assert.Equal(Device.CommandStatus.Success, later.ReadDiskInformation(out di));
            Assert.Equal(DiskInformation.DiskStatusType.Complete, di.DiskStatus);
            IList<TocEntry> toc;
            Assert.Equal(Device.CommandStatus.Success, later.ReadToc(out toc));
            // The TOC holds track 1 and the lead-out entry AAh. The lead-out starts right after
            // the 300 written blocks.
            Assert.Equal(new byte[] { 1, 0xaa }, toc.Select(e => e.TrackNumber).ToArray());
            Assert.Equal(300, toc[1].StartAddress);
            TrackInformation ti;
            // A complete disc has no incomplete track left, so asking for track 0xff fails.
            Assert.Equal(Device.CommandStatus.CheckCondition, later.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 0xff, out ti));
        }

        [Fact]
        public void CdRwBlanksBackToEmpty()
        {
            Device dev = Open("E=CD-RW:{0}/a.img:20000", "E:");
            WriteTrack(dev, Pattern(300 * 2048));
            dev.CloseTrackSession(false, Device.CloseTrackSessionType.CloseSession, 0);
            // Blank must return before blanking ends. WaitReady then has to see the drive busy for
            // at least 1 and at most 9 polls.
            Assert.Equal(Device.CommandStatus.Success, dev.Blank(true, Device.BlankType.MinimalOnlyFirstSessionTrackUnclosed, 0));
            List<int> progress = WaitReady(dev);
            Assert.True(progress.Count > 0 && progress.Count < 10);
            DiskInformation di;
            Assert.Equal(Device.CommandStatus.Success, dev.ReadDiskInformation(out di));
            Assert.Equal(DiskInformation.DiskStatusType.Empty, di.DiskStatus);
            Assert.True(di.Erasable);
            // Blanking the disc empties its image file.
            Assert.Equal(0, new FileInfo(Path.Combine(m_dir, "a.img")).Length);
        }

        [Fact]
        public void BdReFormatsWithSpareAreas()
        {
            Device dev = Open("E=BD-RE:{0}/a.img:40960", "E:");
            DiskInformation di;
            Assert.Equal(Device.CommandStatus.Success, dev.ReadDiskInformation(out di));
            Assert.Equal(DiskInformation.DiskStatusType.Unformatted, di.DiskStatus);
            IList<CapacityDescriptor> caps;
            Assert.Equal(Device.CommandStatus.Success, dev.ReadFormatCapacities(true, out caps));
            Assert.Equal(CapacityDescriptor.DescriptorType.Unformatted, caps[0].DescType);
            // Three BD-RE format sizes are expected, and the middle one is used for the format
            // below.
            uint[] sizes = caps.Where(c => c.FormatType == FormatParameterList.UnitFormatType.BDRE).Select(c => c.NumberOfBlocks).ToArray();
            Assert.Equal(3, sizes.Length);

            FormatParameterList fpl = new FormatParameterList();
            fpl.IMMED = 1;
            fpl.FOV = 1;
            fpl.FormatType = FormatParameterList.UnitFormatType.BDRE;
            fpl.FormatSubType = 2;
            fpl.NumberOfBlocks = sizes[1];
            Assert.Equal(Device.CommandStatus.Success, dev.FormatUnit(fpl));
            Assert.NotEmpty(WaitReady(dev));
            Assert.Equal(Device.CommandStatus.Success, dev.ReadFormatCapacities(false, out caps));
            Assert.Equal(CapacityDescriptor.DescriptorType.FormattedMedia, caps[0].DescType);
            Assert.Equal(sizes[1], caps[0].NumberOfBlocks);
            Assert.Equal(Device.CommandStatus.Success, dev.ReadDiskInformation(out di));
            Assert.Equal(DiskInformation.DiskStatusType.Complete, di.DiskStatus);
            // Writing the last 32 blocks of the chosen size shows that all of the formatted
            // capacity can be written.
            Assert.Equal(Device.CommandStatus.Success, Write(dev, (int)sizes[1] - 32, 32, Pattern(32 * 2048)));
        }

        [Fact]
        public void EmptyTrayFailsWithMediumNotPresent()
        {
            // An empty value after E= gives a drive with no disc in the tray.
            Device dev = Open("E=", "E:");
            bool ready;
            Assert.Equal(Device.CommandStatus.CheckCondition, dev.TestUnitReady(out ready));
            Assert.Equal(0x02, dev.GetSenseKey());
            Assert.Equal(0x3a, dev.GetSenseAsc());
            Assert.Equal(0x00, dev.GetSenseAscq());
        }

        [Fact]
        public void EjectMovesTheTrayAndTellsOfRemovalThenArrival()
        {
            // Two discs are separated by a comma. The eject switches the tray to the second disc,
            // as the DVD+RW profile checked afterwards shows.
            Device dev = Open("E=CD-R:{0}/a.img,DVD+RW:{0}/b.img", "E:");
            List<string> seen = new List<string>();
            EventHandler<MediaChangeEventArgs> handler = (s, e) => seen.Add(e.DriveLetter + e.Change);
            // The handler is removed in finally so it doesn't stay on the static event after this
            // test.
            WinDev.MediaChanged += handler;
            try
            {
                Assert.Equal(Device.CommandStatus.Success, dev.StartStopUnit(true, Device.PowerControl.Active, Device.StartState.Eject));
            }
            finally
            {
                WinDev.MediaChanged -= handler;
            }
            Assert.Equal(new[] { "E:Removed", "E:Arrived" }, seen);
            ushort profile;
            IList<Feature> features;
            dev.GetConfiguration(Device.GetConfigurationType.CurrentFeatures, 0, out profile, out features);
            Assert.Equal(0x001a, profile);
            Assert.Contains(features, f => f.Type == Feature.FeatureType.DVDPlusRW);
        }

        /// <summary>
        /// Packs of 18 bytes as the lead-in carries them: each 3 bytes become 4 six-bit symbols.
        /// </summary>
        private static byte[] LeadInBlock(byte[][] packs)
        {
            // Each group of 3 bytes a, b, c becomes four symbols: a>>2, then the low 2 bits of a
            // with the high 4 of b, then the low 4 of b with the high 2 of c, then the low 6 of c.
            // Four packs are 72 bytes, which make 24 groups and 96 symbols, filling the block.
            byte[] all = packs.SelectMany(p => p).ToArray();
            byte[] block = new byte[96];
            for (int i = 0, o = 0; i < all.Length; i += 3, o += 4)
            {
                block[o] = (byte)(all[i] >> 2);
                block[o + 1] = (byte)(((all[i] & 0x03) << 4) | (all[i + 1] >> 4));
                block[o + 2] = (byte)(((all[i + 1] & 0x0f) << 2) | (all[i + 2] >> 6));
                block[o + 3] = (byte)(all[i + 2] & 0x3f);
            }
            return block;
        }

        [Fact]
        public void SessionAtOnceKeepsTheCdTextLeadIn()
        {
            Device dev = Open("E=CD-R:{0}/a.img:20000", "E:");
            DiskInformation di;
            dev.ReadDiskInformation(out di);
            // The lead-in writes begin at the lead-in start read from the blank disc.
            int leadin = (int)di.LastSessionLeadInStartAddress.LogicalBlockAddress;
            SetWriteParameters(dev, WriteParameterModePage.WriteTypeType.SessionAtOnce, WriteParameterModePage.TrackModeType.AudioWithout2ChannelsPreEmphasis);
            // Lead-in with CD-Text (data form 41h), track 1 pregap at 00:00:00 and start at
            // 00:02:00 (audio from the host), lead-out at 00:06:00 (block 300).
            byte[] cue = { 0x01, 0x00, 0x00, 0x41, 0, 0, 0, 0, 0x21, 0x01, 0x00, 0x00, 0, 0, 0, 0,
                0x21, 0x01, 0x01, 0x00, 0, 0, 2, 0, 0x01, 0xaa, 0x01, 0x01, 0, 0, 6, 0 };
            Assert.Equal(Device.CommandStatus.Success, dev.SendCueSheet(cue));

            // Four distinct packs are built, with pack i holding the bytes 80h+i+b.
            byte[][] packs = Enumerable.Range(0, 4).Select(i => Enumerable.Range(0, 18).Select(b => (byte)(0x80 + i + b)).ToArray()).ToArray();
            byte[] block = LeadInBlock(packs);
            // The lead-in runs up to block -150 in commands of 600 blocks, each block repeating
            // the same 96-byte block. From -11634 that is 11484 blocks: 19 commands of 600 and a
            // last one of 84.
            for (int lba = leadin; lba < -150; lba += 600)
            {
                int n = Math.Min(600, -150 - lba);
                Assert.Equal(Device.CommandStatus.Success, Write(dev, lba, n, Enumerable.Repeat(block, n).SelectMany(b => b).ToArray()));
            }
            byte[] audio = Pattern(450 * 2352);
            // The 450 audio blocks run from the pregap at -150 to 300, 25 per command. The offset
            // (lba+150)*2352 maps block -150 to the start of the buffer.
            for (int lba = -150; lba < 300; lba += 25)
            {
                Assert.Equal(Device.CommandStatus.Success, Write(dev, lba, 25, audio.Skip((lba + 150) * 2352).Take(25 * 2352).ToArray()));
            }
            // After SynchronizeCache the disc is expected to read as complete.
            Assert.Equal(Device.CommandStatus.Success, dev.SynchronizeCache(false));

            Assert.Equal(Device.CommandStatus.Success, dev.ReadDiskInformation(out di));
            Assert.Equal(DiskInformation.DiskStatusType.Complete, di.DiskStatus);
            byte[] text;
            Assert.Equal(Device.CommandStatus.Success, dev.ReadCdText(out text));
            // The CD-Text comes back as the packs' raw 72 bytes, so the six-bit symbols have been
            // turned back into bytes.
            Assert.Equal(packs.SelectMany(p => p).ToArray(), text);
            byte[] back = new byte[25 * 2352];
            Assert.Equal(Device.CommandStatus.Success, Read(dev, 275, back, true));
            // Block 275 is 425 blocks after -150, so its bytes start at 425*2352 in the audio
            // buffer.
            Assert.Equal(audio.Skip(425 * 2352).ToArray(), back);
            // A 2048-byte data read of the audio track is expected to fail.
            Assert.Equal(Device.CommandStatus.CheckCondition, Read(dev, 0, new byte[2048], false));
        }
    }
}
