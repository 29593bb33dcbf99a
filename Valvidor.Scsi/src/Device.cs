using System;
using System.Collections.Generic;
using Valvidor.Logging;

namespace Valvidor.Scsi
{
    /// <summary>
    /// An MMC drive (CD, DVD or Blu-ray) opened through the device layer. Each command builds
    /// its command block, sends it with WinDev's SCSI pass-through and parses the reply with the
    /// MMC byte layout. A command that ends in CHECK CONDITION keeps its sense data for
    /// GetSenseKey, GetSenseAsc, GetSenseAscq and GetSenseProgress. Out results are never null,
    /// even when the command fails.
    /// </summary>
    public class Device : IDisposable
    {
        /// <summary>
        /// The SCSI status of a command; IoctlFailed when the device layer could not send it
        /// (LastError tells why).
        /// </summary>
        public enum CommandStatus
        {
            Success = 0x00,
            CheckCondition = 0x02,
            IoctlFailed = 0x100
        }

        /// <summary>
        /// The close function of CLOSE TRACK/SESSION, byte 2 bits 2-0.
        /// </summary>
        public enum CloseTrackSessionType
        {
            CloseTrack = 1,
            CloseSession = 2,
            /// <summary>BD-R and DVD+R: close the session and the disc.</summary>
            FinalizeDisc = 6
        }

        /// <summary>
        /// The blanking type of BLANK, byte 1 bits 2-0.
        /// </summary>
        public enum BlankType
        {
            Entire = 0,
            MinimalOnlyFirstSessionTrackUnclosed = 1
        }

        /// <summary>
        /// The page control of MODE SENSE, byte 2 bits 7-6.
        /// </summary>
        public enum PageControl
        {
            Current = 0
        }

        /// <summary>
        /// What the number of READ TRACK INFORMATION names, byte 1 bits 1-0.
        /// </summary>
        public enum ReadTrackType
        {
            LogicalTrackNumber = 1
        }

        /// <summary>
        /// PREVENT ALLOW MEDIUM REMOVAL, byte 4 bits 1-0.
        /// </summary>
        public enum PreventAllow
        {
            AllowRemoval = 0,
            Prevent = 1
        }

        /// <summary>
        /// The power condition of START STOP UNIT, byte 4 bits 7-4. Active is 0, the condition
        /// under which the start and eject bits take effect.
        /// </summary>
        public enum PowerControl
        {
            Active = 0
        }

        /// <summary>
        /// The LoEj and Start bits of START STOP UNIT, byte 4 bits 1-0.
        /// </summary>
        public enum StartState
        {
            Stop = 0,
            Start = 1,
            Eject = 2,
            Load = 3
        }

        /// <summary>
        /// The RT field of GET CONFIGURATION, byte 1 bits 1-0.
        /// </summary>
        public enum GetConfigurationType
        {
            AllFeatures = 0,
            CurrentFeatures = 1,
            OneFeature = 2
        }

        private const int SenseLength = 18;

        private Logger m_logger;
        private WinDev m_dev;
        private string m_name;
        private uint m_last_error;
        private bool m_log_sense = true;
        private byte[] m_sense = new byte[SenseLength];

        public Device(Logger l)
        {
            m_logger = l;
        }

        /// <summary>
        /// Opens the drive named as DeviceInfo.DeviceName gives it; false (with LastError set)
        /// when the device layer cannot open it.
        /// </summary>
        public bool Open(string name)
        {
            Dispose();
            m_name = name;
            WinDev dev = new WinDev();
            if (!dev.Open(name))
            {
                m_last_error = dev.LastError;
                return false;
            }
            m_dev = dev;
            return true;
        }

        /// <summary>
        /// Closes the drive; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_dev != null)
            {
                m_dev.Dispose();
                m_dev = null;
            }
        }

        /// <summary>
        /// The name given to Open.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The device layer's error code of the last failed open or request.
        /// </summary>
        public uint LastError
        {
            get { return m_last_error; }
        }

        /// <summary>
        /// While false, the sense data of failing commands is not logged.
        /// </summary>
        public bool LogSenseState
        {
            get { return m_log_sense; }
            set { m_log_sense = value; }
        }

        /// <summary>
        /// The most bytes one command can transfer.
        /// </summary>
        public int MaximumTransferLength
        {
            get { return (m_dev == null) ? 65536 : m_dev.MaximumTransferLength; }
        }

        public Logger GetLogger()
        {
            return m_logger;
        }

        public byte GetSenseKey()
        {
            return (byte)(m_sense[2] & 0x0f);
        }

        public byte GetSenseAsc()
        {
            return m_sense[12];
        }

        public byte GetSenseAscq()
        {
            return m_sense[13];
        }

        /// <summary>
        /// The progress of a format, blank or close running in the background, 0 to 100, from
        /// sense bytes 16-17 when SKSV (byte 15 bit 7) is set; -1 otherwise.
        /// </summary>
        public int GetSenseProgress()
        {
            if ((m_sense[15] & 0x80) == 0)
            {
                return -1;
            }
            return ByteOrder.Get16(m_sense, 16) * 100 / 65536;
        }

        #region Commands

        /// <summary>
        /// TEST UNIT READY (00h): ready is true when the drive answers GOOD.
        /// </summary>
        public CommandStatus TestUnitReady(out bool ready)
        {
            CommandStatus st = SendCommand(new byte[6], WinDev.DataDirection.None, null);
            ready = (st == CommandStatus.Success);
            return st;
        }

        /// <summary>
        /// REQUEST SENSE (03h): the reply becomes the sense data that GetSenseKey, GetSenseAsc,
        /// GetSenseAscq and GetSenseProgress read, so a background operation can be followed.
        /// </summary>
        public CommandStatus RequestSense()
        {
            byte[] cdb = new byte[6];
            cdb[0] = 0x03;
            cdb[4] = SenseLength;
            byte[] data = new byte[SenseLength];
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, data);
            if (st == CommandStatus.Success)
            {
                m_sense = data;
            }
            return st;
        }

        /// <summary>
        /// FORMAT UNIT (04h) with FmtData set and format code 001b.
        /// </summary>
        public CommandStatus FormatUnit(FormatParameterList list)
        {
            byte[] cdb = new byte[6];
            cdb[0] = 0x04;
            cdb[1] = 0x11;
            return SendCommand(cdb, WinDev.DataDirection.Out, list.GetBytes());
        }

        /// <summary>
        /// INQUIRY (12h), the standard 36 bytes.
        /// </summary>
        public CommandStatus Inquiry(out InquiryData data)
        {
            byte[] cdb = new byte[6];
            cdb[0] = 0x12;
            cdb[4] = 36;
            byte[] buf = new byte[36];
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            data = (st == CommandStatus.Success) ? new InquiryData(buf) : new InquiryData();
            return st;
        }

        /// <summary>
        /// START STOP UNIT (1Bh); Eject with power condition Active opens the tray.
        /// </summary>
        public CommandStatus StartStopUnit(bool immed, PowerControl power, StartState state)
        {
            byte[] cdb = new byte[6];
            cdb[0] = 0x1b;
            cdb[1] = (byte)(immed ? 1 : 0);
            cdb[4] = (byte)(((int)power << 4) | (int)state);
            return SendCommand(cdb, WinDev.DataDirection.None, null);
        }

        /// <summary>
        /// PREVENT ALLOW MEDIUM REMOVAL (1Eh).
        /// </summary>
        public CommandStatus PreventAllowMediumRemoval(PreventAllow pa)
        {
            byte[] cdb = new byte[6];
            cdb[0] = 0x1e;
            cdb[4] = (byte)pa;
            return SendCommand(cdb, WinDev.DataDirection.None, null);
        }

        /// <summary>
        /// READ FORMAT CAPACITIES (23h). With all false only the first (current or maximum)
        /// descriptor is asked for. On failure the list holds one empty descriptor.
        /// </summary>
        public CommandStatus ReadFormatCapacities(bool all, out IList<CapacityDescriptor> caps)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x23;
            byte[] buf = new byte[all ? 252 : 12];
            ByteOrder.Put16(cdb, 7, buf.Length);
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            caps = new List<CapacityDescriptor>();
            if (st == CommandStatus.Success)
            {
                int end = Math.Min(buf.Length, 4 + buf[3]);
                for (int offset = 4; offset + 8 <= end; offset += 8)
                {
                    caps.Add(new CapacityDescriptor(buf, offset));
                }
            }
            if (caps.Count == 0)
            {
                caps.Add(new CapacityDescriptor(new byte[8], 0));
            }
            return st;
        }

        /// <summary>
        /// READ CAPACITY (25h): the last readable block and the block length in bytes.
        /// </summary>
        public CommandStatus ReadCapacity(out int lastAddress, out int blockLength)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x25;
            byte[] buf = new byte[8];
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            lastAddress = ByteOrder.Get32(buf, 0);
            blockLength = ByteOrder.Get32(buf, 4);
            return st;
        }

        /// <summary>
        /// READ(10) (28h): count blocks from lba into data, which holds size bytes.
        /// </summary>
        public CommandStatus Read(int lba, int count, IntPtr data, int size)
        {
            return SendCommand(BlockCommand(0x28, lba, count), WinDev.DataDirection.In, data, size);
        }

        /// <summary>
        /// WRITE(10) (2Ah): count blocks from data (size bytes) to lba. On a CD the lba may be
        /// negative: the pregap before block 0, and the lead-in whose CD-Text a session at once
        /// burn writes.
        /// </summary>
        public CommandStatus Write(int lba, int count, IntPtr data, int size)
        {
            return SendCommand(BlockCommand(0x2a, lba, count), WinDev.DataDirection.Out, data, size);
        }

        /// <summary>
        /// SYNCHRONIZE CACHE (35h): the drive records what its buffer holds.
        /// </summary>
        public CommandStatus SynchronizeCache(bool immed)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x35;
            cdb[1] = (byte)(immed ? 0x02 : 0);
            return SendCommand(cdb, WinDev.DataDirection.None, null);
        }

        /// <summary>
        /// READ TOC (43h) format 0000b with block addresses: one entry a track, then the
        /// lead-out (track AAh).
        /// </summary>
        public CommandStatus ReadToc(out IList<TocEntry> entries)
        {
            byte[] buf;
            CommandStatus st = ReadToc(0, out buf);
            entries = new List<TocEntry>();
            for (int offset = 4; offset + 8 <= buf.Length; offset += 8)
            {
                entries.Add(new TocEntry(buf, offset));
            }
            return st;
        }

        /// <summary>
        /// READ TOC (43h) format 0101b: the CD-Text packs of the lead-in, 18 bytes each.
        /// </summary>
        public CommandStatus ReadCdText(out byte[] packs)
        {
            byte[] buf;
            CommandStatus st = ReadToc(5, out buf);
            packs = new byte[Math.Max(0, buf.Length - 4) / 18 * 18];
            Array.Copy(buf, Math.Min(4, buf.Length), packs, 0, packs.Length);
            return st;
        }

        /// <summary>
        /// GET CONFIGURATION (46h): the current profile (header bytes 6-7) and the feature
        /// descriptors from startingFeature on, as type asks.
        /// </summary>
        public CommandStatus GetConfiguration(GetConfigurationType type, ushort startingFeature, out ushort currentProfile, out IList<Feature> features)
        {
            return GetConfiguration(type, startingFeature, 4096, out currentProfile, out features);
        }

        /// <summary>
        /// READ DISC INFORMATION (51h). The current profile is read first, because on CD the
        /// lead-in and lead-out fields are CD times; on a blank BD-RE or DVD-RAM the format
        /// capacities tell whether the disc is Unformatted.
        /// </summary>
        public CommandStatus ReadDiskInformation(out DiskInformation info)
        {
            info = new DiskInformation();
            ushort profile;
            IList<Feature> features;
            CommandStatus st = GetConfiguration(GetConfigurationType.OneFeature, 0, 8, out profile, out features);
            if (st != CommandStatus.Success)
            {
                return st;
            }
            byte[] cdb = new byte[10];
            cdb[0] = 0x51;
            byte[] buf = new byte[DiskInformation.Length];
            ByteOrder.Put16(cdb, 7, buf.Length);
            st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            if (st != CommandStatus.Success)
            {
                return st;
            }
            info = new DiskInformation(buf, profile >= 0x08 && profile <= 0x0a);
            if (info.DiskStatus == DiskInformation.DiskStatusType.Empty && (profile == 0x12 || profile == 0x43))
            {
                IList<CapacityDescriptor> caps;
                if (ReadFormatCapacities(false, out caps) == CommandStatus.Success && caps[0].DescType == CapacityDescriptor.DescriptorType.Unformatted)
                {
                    info.SetUnformatted();
                }
            }
            return st;
        }

        /// <summary>
        /// READ TRACK INFORMATION (52h). Track number FFh names the invisible track, where the
        /// next track will be written.
        /// </summary>
        public CommandStatus ReadTrackInformation(ReadTrackType type, uint number, out TrackInformation info)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x52;
            cdb[1] = (byte)type;
            ByteOrder.Put32(cdb, 2, number);
            byte[] buf = new byte[TrackInformation.Length];
            ByteOrder.Put16(cdb, 7, buf.Length);
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            info = (st == CommandStatus.Success) ? new TrackInformation(buf) : new TrackInformation();
            return st;
        }

        /// <summary>
        /// SEND OPC INFORMATION (54h); with doOpc the drive calibrates its laser power. The table
        /// may be null.
        /// </summary>
        public CommandStatus SendOpcInformation(bool doOpc, byte[] table)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x54;
            cdb[1] = (byte)(doOpc ? 1 : 0);
            ByteOrder.Put16(cdb, 7, (table == null) ? 0 : table.Length);
            return SendCommand(cdb, WinDev.DataDirection.Out, table);
        }

        /// <summary>
        /// MODE SELECT(10) (55h) with PF set; save sets SP.
        /// </summary>
        public CommandStatus ModeSelect(bool save, ModeTable table)
        {
            byte[] data = table.GetBytes();
            byte[] cdb = new byte[10];
            cdb[0] = 0x55;
            cdb[1] = (byte)(0x10 | (save ? 1 : 0));
            ByteOrder.Put16(cdb, 7, data.Length);
            return SendCommand(cdb, WinDev.DataDirection.Out, data);
        }

        /// <summary>
        /// CLOSE TRACK/SESSION (5Bh); number is the track to close, unused for a session.
        /// </summary>
        public CommandStatus CloseTrackSession(bool immed, CloseTrackSessionType type, ushort number)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x5b;
            cdb[1] = (byte)(immed ? 1 : 0);
            cdb[2] = (byte)type;
            ByteOrder.Put16(cdb, 4, number);
            return SendCommand(cdb, WinDev.DataDirection.None, null);
        }

        /// <summary>
        /// READ BUFFER CAPACITY (5Ch): the size of the drive's write buffer and how much of it is
        /// free, in bytes.
        /// </summary>
        public CommandStatus ReadBufferCapacity(out int length, out int available)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x5c;
            byte[] buf = new byte[12];
            ByteOrder.Put16(cdb, 7, buf.Length);
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            length = ByteOrder.Get32(buf, 4);
            available = ByteOrder.Get32(buf, 8);
            return st;
        }

        /// <summary>
        /// SEND CUE SHEET (5Dh): the layout of a session at once burn, 8 bytes an entry.
        /// </summary>
        public CommandStatus SendCueSheet(byte[] sheet)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x5d;
            ByteOrder.Put24(cdb, 6, sheet.Length);
            return SendCommand(cdb, WinDev.DataDirection.Out, sheet);
        }

        /// <summary>
        /// MODE SENSE(10) (5Ah) of one page, without block descriptors.
        /// </summary>
        public CommandStatus ModeSense(PageControl pc, byte page, out ModeTable table)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x5a;
            cdb[1] = 0x08;
            cdb[2] = (byte)(((int)pc << 6) | (page & 0x3f));
            byte[] buf = new byte[256];
            ByteOrder.Put16(cdb, 7, buf.Length);
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            table = (st == CommandStatus.Success) ? new ModeTable(buf) : new ModeTable();
            return st;
        }

        /// <summary>
        /// BLANK (A1h) of a CD-RW or DVD-RW; address is the track or block the type may name.
        /// </summary>
        public CommandStatus Blank(bool immed, BlankType type, uint address)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xa1;
            cdb[1] = (byte)((immed ? 0x10 : 0) | (int)type);
            ByteOrder.Put32(cdb, 2, address);
            return SendCommand(cdb, WinDev.DataDirection.None, null);
        }

        /// <summary>
        /// GET PERFORMANCE (ACh) type 03h: the write speeds the drive offers for the medium.
        /// </summary>
        public CommandStatus GetWriteSpeeds(out IList<WriteSpeedDescriptor> speeds)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xac;
            ByteOrder.Put16(cdb, 8, 32);
            cdb[10] = 0x03;
            byte[] buf = new byte[8 + 32 * 16];
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            speeds = new List<WriteSpeedDescriptor>();
            if (st == CommandStatus.Success)
            {
                int end = Math.Min(buf.Length, ByteOrder.Get32(buf, 0) + 4);
                for (int offset = 8; offset + 16 <= end; offset += 16)
                {
                    speeds.Add(new WriteSpeedDescriptor(buf, offset));
                }
            }
            return st;
        }

        /// <summary>
        /// SET STREAMING (B6h) with one performance descriptor: read and write speeds in kB/s up
        /// to block endAddress.
        /// </summary>
        public CommandStatus SetStreaming(int endAddress, int readSpeed, int writeSpeed)
        {
            byte[] data = new byte[28];
            ByteOrder.Put32(data, 8, endAddress);
            ByteOrder.Put32(data, 12, readSpeed);
            ByteOrder.Put32(data, 16, 1000);
            ByteOrder.Put32(data, 20, writeSpeed);
            ByteOrder.Put32(data, 24, 1000);
            byte[] cdb = new byte[12];
            cdb[0] = 0xb6;
            ByteOrder.Put16(cdb, 9, data.Length);
            return SendCommand(cdb, WinDev.DataDirection.Out, data);
        }

        /// <summary>
        /// SET CD SPEED (BBh): speeds in kB/s, FFFFh for the fastest.
        /// </summary>
        public CommandStatus SetCdSpeed(ushort readSpeed, ushort writeSpeed)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xbb;
            ByteOrder.Put16(cdb, 2, readSpeed);
            ByteOrder.Put16(cdb, 4, writeSpeed);
            return SendCommand(cdb, WinDev.DataDirection.None, null);
        }

        /// <summary>
        /// READ CD (BEh) of the user data: 2352 bytes a block in an audio track, 2048 in a
        /// mode 1 data track.
        /// </summary>
        public CommandStatus ReadCd(int lba, int count, IntPtr data, int size)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xbe;
            ByteOrder.Put32(cdb, 2, lba);
            ByteOrder.Put24(cdb, 6, count);
            cdb[9] = 0x10;
            return SendCommand(cdb, WinDev.DataDirection.In, data, size);
        }

        #endregion

        private CommandStatus GetConfiguration(GetConfigurationType type, ushort startingFeature, int length, out ushort currentProfile, out IList<Feature> features)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x46;
            cdb[1] = (byte)type;
            ByteOrder.Put16(cdb, 2, startingFeature);
            ByteOrder.Put16(cdb, 7, length);
            byte[] buf = new byte[length];
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            currentProfile = (ushort)ByteOrder.Get16(buf, 6);
            features = new List<Feature>();
            if (st == CommandStatus.Success)
            {
                int end = Math.Min(buf.Length, ByteOrder.Get32(buf, 0) + 4);
                for (int offset = 8; offset + 4 <= end && offset + 4 + buf[offset + 3] <= end; offset += 4 + buf[offset + 3])
                {
                    features.Add(new Feature(buf, offset));
                }
            }
            return st;
        }

        /// <summary>
        /// READ TOC (43h) in the given format; data holds the reply as long as the drive says
        /// it is.
        /// </summary>
        private CommandStatus ReadToc(byte format, out byte[] data)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0x43;
            cdb[2] = format;
            byte[] buf = new byte[65534];
            ByteOrder.Put16(cdb, 7, buf.Length);
            CommandStatus st = SendCommand(cdb, WinDev.DataDirection.In, buf);
            int length = (st == CommandStatus.Success) ? Math.Min(buf.Length, ByteOrder.Get16(buf, 0) + 2) : 0;
            data = new byte[length];
            Array.Copy(buf, data, length);
            return st;
        }

        private static byte[] BlockCommand(byte opcode, int lba, int count)
        {
            byte[] cdb = new byte[10];
            cdb[0] = opcode;
            ByteOrder.Put32(cdb, 2, lba);
            ByteOrder.Put16(cdb, 7, count);
            return cdb;
        }

        private unsafe CommandStatus SendCommand(byte[] cdb, WinDev.DataDirection dir, byte[] data)
        {
            fixed (byte* p = data)
            {
                return SendCommand(cdb, dir, (IntPtr)p, (data == null) ? 0 : data.Length);
            }
        }

        /// <summary>
        /// Sends one command through the device layer. The sense data of a CHECK CONDITION is
        /// kept, and logged while LogSenseState is on.
        /// </summary>
        private CommandStatus SendCommand(byte[] cdb, WinDev.DataDirection dir, IntPtr data, int size)
        {
            if (m_dev == null)
            {
                m_last_error = WinDev.ErrorInvalidHandle;
                return CommandStatus.IoctlFailed;
            }
            byte[] sense = new byte[SenseLength];
            byte status;
            if (!m_dev.SendPassThrough(cdb, dir, data, size, sense, out status))
            {
                m_last_error = m_dev.LastError;
                Log(UserMessage.Category.Error, "SCSI command " + cdb[0].ToString("X2") + "h could not be sent: " + WinDev.Win32ErrorToString(m_last_error));
                return CommandStatus.IoctlFailed;
            }
            if (status == (byte)CommandStatus.CheckCondition)
            {
                m_sense = sense;
                if (m_log_sense)
                {
                    Log(UserMessage.Category.Debug, "SCSI command " + cdb[0].ToString("X2") + "h failed, sense key " + GetSenseKey().ToString("X")
                        + ", ASC/ASCQ " + GetSenseAsc().ToString("X2") + "/" + GetSenseAscq().ToString("X2"));
                }
            }
            return (CommandStatus)status;
        }

        private void Log(UserMessage.Category c, string text)
        {
            if (m_logger != null)
            {
                m_logger.LogMessage(new UserMessage(c, 1, text));
            }
        }
    }
}
