using System;
using System.Collections.Generic;

namespace Valvidor.Scsi
{
    /// <summary>
    /// The pages of a MODE SENSE(10) reply. ModeSelect sends the pages back, edited, as a
    /// MODE SELECT(10) parameter list.
    /// </summary>
    public class ModeTable
    {
        private List<ModePage> m_pages = new List<ModePage>();

        public ModeTable()
        {
        }

        /// <summary>
        /// Reads the pages after the 8-byte header and the block descriptors.
        /// </summary>
        internal ModeTable(byte[] data)
        {
            int end = Math.Min(data.Length, ByteOrder.Get16(data, 0) + 2);
            int offset = 8 + ByteOrder.Get16(data, 6);
            while (offset + 2 <= end && offset + 2 + data[offset + 1] <= end)
            {
                byte[] page = new byte[2 + data[offset + 1]];
                Array.Copy(data, offset, page, 0, page.Length);
                if ((page[0] & 0x3f) == (int)ModePage.ModePageType.WriteParameters)
                {
                    m_pages.Add(new WriteParameterModePage(page));
                }
                else
                {
                    m_pages.Add(new ModePage(page));
                }
                offset += page.Length;
            }
        }

        public IList<ModePage> Pages
        {
            get { return m_pages; }
        }

        /// <summary>
        /// An 8-byte header with no block descriptors, then each page with its PS bit cleared,
        /// since that bit is reserved in MODE SELECT.
        /// </summary>
        internal byte[] GetBytes()
        {
            List<byte> b = new List<byte>(new byte[8]);
            foreach (ModePage p in m_pages)
            {
                byte[] page = p.GetBytes();
                page[0] &= 0x7f;
                b.AddRange(page);
            }
            return b.ToArray();
        }
    }

    /// <summary>
    /// One mode page, kept as its bytes: byte 0 holds PS and the page code, byte 1 the length
    /// of what follows.
    /// </summary>
    public class ModePage
    {
        public enum ModePageType
        {
            WriteParameters = 0x05
        }

        protected byte[] m_data;

        public ModePage(byte[] data)
        {
            m_data = data;
        }

        public ModePageType PageCode
        {
            get { return (ModePageType)(m_data[0] & 0x3f); }
        }

        public bool ParametersSavable
        {
            get { return (m_data[0] & 0x80) != 0; }
            set { SetBits(0, 0x80, value ? 0x80 : 0); }
        }

        public byte[] GetBytes()
        {
            return (byte[])m_data.Clone();
        }

        protected void SetBits(int offset, int mask, int value)
        {
            m_data[offset] = (byte)((m_data[offset] & ~mask) | (value & mask));
        }
    }

    /// <summary>
    /// The write parameters page (05h): how the next WRITE commands record on the medium.
    /// </summary>
    public class WriteParameterModePage : ModePage
    {
        /// <summary>
        /// Byte 2 bits 3-0. RestrictedOverwritePacketWrite is packet writing with the FP bit
        /// (byte 3 bit 5) set.
        /// </summary>
        public enum WriteTypeType
        {
            PacketIncremental = 0,
            TrackAtOnce = 1,
            SessionAtOnce = 2,
            RestrictedOverwritePacketWrite = 0x10
        }

        /// <summary>
        /// Byte 3 bits 3-0, the CD control nibble of the track.
        /// </summary>
        public enum TrackModeType
        {
            AudioWithout2ChannelsPreEmphasis = 0,
            AudioWith2ChannelsPreEmphasis = 1,
            DataTrack = 4,
            IncrementalSourceImage = 5
        }

        /// <summary>
        /// Byte 4 bits 3-0: the block the host sends, 0 for 2352 bytes of audio, 8 for 2048
        /// bytes of mode 1 (or DVD) data.
        /// </summary>
        public enum DataBlockTypeType
        {
            Audio_RawData = 0,
            Mode_1 = 8
        }

        /// <summary>
        /// Byte 3 bits 7-6: 11b leaves the disc open for another session, 00b closes it.
        /// </summary>
        public enum MultiSessionType
        {
            Final = 0,
            Multisession = 3
        }

        /// <summary>
        /// Byte 8.
        /// </summary>
        public enum SessionFormatType
        {
            CDDataDisk = 0x00
        }

        public WriteParameterModePage(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// BUFE, byte 2 bit 6: buffer underrun protection on.
        /// </summary>
        public bool BurnProof
        {
            get { return (m_data[2] & 0x40) != 0; }
            set { SetBits(2, 0x40, value ? 0x40 : 0); }
        }

        public WriteTypeType WriteType
        {
            get
            {
                int type = m_data[2] & 0x0f;
                if (type == 0 && (m_data[3] & 0x20) != 0)
                {
                    return WriteTypeType.RestrictedOverwritePacketWrite;
                }
                return (WriteTypeType)type;
            }
            set
            {
                SetBits(3, 0x20, value == WriteTypeType.RestrictedOverwritePacketWrite ? 0x20 : 0);
                SetBits(2, 0x0f, (int)value);
            }
        }

        public TrackModeType TrackMode
        {
            get { return (TrackModeType)(m_data[3] & 0x0f); }
            set { SetBits(3, 0x0f, (int)value); }
        }

        public MultiSessionType MultiSession
        {
            get { return (MultiSessionType)(m_data[3] >> 6); }
            set { SetBits(3, 0xc0, (int)value << 6); }
        }

        public DataBlockTypeType DataBlockType
        {
            get { return (DataBlockTypeType)(m_data[4] & 0x0f); }
            set { SetBits(4, 0x0f, (int)value); }
        }

        public SessionFormatType SessionFormat
        {
            get { return (SessionFormatType)m_data[8]; }
            set { m_data[8] = (byte)value; }
        }

        /// <summary>
        /// Bytes 10-13: blocks per fixed packet.
        /// </summary>
        public int PacketSize
        {
            get { return ByteOrder.Get32(m_data, 10); }
            set { ByteOrder.Put32(m_data, 10, value); }
        }
    }
}
