using System;

namespace Valvidor.Scsi
{
    /// <summary>
    /// One feature descriptor of the GET CONFIGURATION (46h) reply.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Feature codes.
        /// </summary>
        public enum FeatureType
        {
            ProfileList = 0x0000,
            Core = 0x0001,
            RemovableMedium = 0x0003,
            RandomReadable = 0x0010,
            CDRead = 0x001e,
            DVDRead = 0x001f,
            RandomWritable = 0x0020,
            IncrementalStreamingWritable = 0x0021,
            Formattable = 0x0023,
            RestrictedOverwrite = 0x0026,
            DVDPlusRW = 0x002a,
            DVDPlusR = 0x002b,
            TrackAtOnce = 0x002d,
            /// <summary>CD Mastering: session at once with a cue sheet.</summary>
            SessionAtOnce = 0x002e,
            DVDMinusRWrite = 0x002f,
            BDRead = 0x0040,
            BDWrite = 0x0041
        }

        private byte[] m_data;

        internal Feature(byte[] data, int offset)
        {
            m_data = new byte[4 + data[offset + 3]];
            Array.Copy(data, offset, m_data, 0, m_data.Length);
        }

        public FeatureType Type
        {
            get { return (FeatureType)ByteOrder.Get16(m_data, 0); }
        }

        /// <summary>
        /// Byte 2 bit 0: the feature works with the medium now in the drive.
        /// </summary>
        public bool Current
        {
            get { return (m_data[2] & 0x01) != 0; }
        }

        public bool Persistent
        {
            get { return (m_data[2] & 0x02) != 0; }
        }

        /// <summary>
        /// The BUF bit (byte 4 bit 6) of the track at once, session at once and DVD-R write
        /// features: the drive guards against buffer underrun.
        /// </summary>
        public bool BurnProof
        {
            get
            {
                return (Type == FeatureType.TrackAtOnce || Type == FeatureType.SessionAtOnce || Type == FeatureType.DVDMinusRWrite)
                    && m_data.Length > 4 && (m_data[4] & 0x40) != 0;
            }
        }

        /// <summary>
        /// The bytes after the 4-byte feature header.
        /// </summary>
        public byte[] AdditionalData
        {
            get
            {
                byte[] b = new byte[m_data.Length - 4];
                Array.Copy(m_data, 4, b, 0, b.Length);
                return b;
            }
        }
    }

    /// <summary>
    /// The standard INQUIRY (12h) data: the drive's vendor, product and revision.
    /// </summary>
    public class InquiryData
    {
        private byte[] m_data;

        public InquiryData()
        {
            m_data = new byte[36];
        }

        internal InquiryData(byte[] data)
        {
            m_data = data;
        }

        public string VendorIdentification
        {
            get { return Text(8, 8); }
        }

        public string ProductIdentification
        {
            get { return Text(16, 16); }
        }

        public string ProductRevision
        {
            get { return Text(32, 4); }
        }

        private string Text(int offset, int length)
        {
            return System.Text.Encoding.ASCII.GetString(m_data, offset, length).Trim('\0', ' ');
        }
    }

    /// <summary>
    /// One write speed descriptor of GET PERFORMANCE (ACh) type 03h. Speeds are in kB/s
    /// (1000 bytes a second).
    /// </summary>
    public class WriteSpeedDescriptor
    {
        private byte[] m_data;

        internal WriteSpeedDescriptor(byte[] data, int offset)
        {
            m_data = new byte[16];
            Array.Copy(data, offset, m_data, 0, 16);
        }

        /// <summary>
        /// The last address of the medium the speeds hold for.
        /// </summary>
        public int EndAddress
        {
            get { return ByteOrder.Get32(m_data, 4); }
        }

        public int ReadSpeed
        {
            get { return ByteOrder.Get32(m_data, 8); }
        }

        public int WriteSpeed
        {
            get { return ByteOrder.Get32(m_data, 12); }
        }
    }

    /// <summary>
    /// One track descriptor of READ TOC (43h) format 0000b, addresses as block numbers; the
    /// last one of a table is the lead-out, track AAh.
    /// </summary>
    public class TocEntry
    {
        private byte[] m_data;

        internal TocEntry(byte[] data, int offset)
        {
            m_data = new byte[8];
            Array.Copy(data, offset, m_data, 0, 8);
        }

        public byte Adr
        {
            get { return (byte)(m_data[1] >> 4); }
        }

        /// <summary>
        /// The CD control nibble: bit 2 set for a data track.
        /// </summary>
        public byte Control
        {
            get { return (byte)(m_data[1] & 0x0f); }
        }

        public byte TrackNumber
        {
            get { return m_data[2]; }
        }

        public int StartAddress
        {
            get { return ByteOrder.Get32(m_data, 4); }
        }
    }
}
