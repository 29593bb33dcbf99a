using System;

namespace Valvidor.Scsi
{
    /// <summary>
    /// One 8-byte descriptor of the READ FORMAT CAPACITIES (23h) reply. The first descriptor of
    /// a reply describes the medium as it is (current or maximum capacity); the ones after it
    /// are the formats the medium can take.
    /// </summary>
    public class CapacityDescriptor
    {
        /// <summary>
        /// Byte 4 bits 1-0 of the first descriptor; the formattable descriptors carry 00b there.
        /// </summary>
        public enum DescriptorType
        {
            Reserved = 0,
            Unformatted = 1,
            FormattedMedia = 2,
            NoMedia = 3
        }

        private byte[] m_data;

        internal CapacityDescriptor(byte[] data, int offset)
        {
            m_data = new byte[8];
            Array.Copy(data, offset, m_data, 0, 8);
        }

        public uint NumberOfBlocks
        {
            get { return (uint)ByteOrder.Get32(m_data, 0); }
        }

        public DescriptorType DescType
        {
            get { return (DescriptorType)(m_data[4] & 0x03); }
        }

        /// <summary>
        /// Byte 4 bits 7-2: the format type a formattable descriptor offers.
        /// </summary>
        public FormatParameterList.UnitFormatType FormatType
        {
            get { return (FormatParameterList.UnitFormatType)(m_data[4] >> 2); }
        }

        /// <summary>
        /// Bytes 5-7: the block length in the first descriptor, the format's own parameter in the
        /// others.
        /// </summary>
        public uint Parameter
        {
            get { return (uint)ByteOrder.Get24(m_data, 5); }
        }
    }

    /// <summary>
    /// The parameter list of FORMAT UNIT (04h): a 4-byte header and one format descriptor.
    /// </summary>
    public class FormatParameterList
    {
        /// <summary>
        /// Format types (descriptor byte 4 bits 7-2).
        /// </summary>
        public enum UnitFormatType
        {
            /// <summary>Full format (DVD-RAM: Parameter is the block length, 800h).</summary>
            FormatMedia = 0x00,
            /// <summary>DVD-RW: quick grow the last session.</summary>
            QuickGrowNoBlanking = 0x13,
            /// <summary>DVD-RW: quick add session.</summary>
            QuickAddSession = 0x14,
            /// <summary>DVD-RW: quick format to restricted overwrite.</summary>
            QuickGrowFull = 0x15,
            /// <summary>DVD+RW full format.</summary>
            DVDPlusRWFull = 0x26,
            /// <summary>BD-RE with spare areas; the sub type chooses the certification.</summary>
            BDRE = 0x30,
            /// <summary>BD-R with spare areas; sub type 0 or 1 sequential (SRM), 2 random (RRM).</summary>
            BDFormatMedia = 0x32
        }

        /// <summary>
        /// Header byte 1 bits 1 (IMMED), 7 (FOV) and 5 (DCRT), each 0 or 1.
        /// </summary>
        public byte IMMED;
        public byte FOV;
        public byte DCRT;
        public uint NumberOfBlocks;
        public UnitFormatType FormatType;
        public byte FormatSubType;
        /// <summary>
        /// The type dependent parameter, descriptor bytes 5-7.
        /// </summary>
        public uint Parameter;

        public FormatParameterList()
        {
        }

        internal byte[] GetBytes()
        {
            byte[] b = new byte[12];
            b[1] = (byte)((FOV << 7) | (DCRT << 5) | (IMMED << 1));
            ByteOrder.Put16(b, 2, 8);
            ByteOrder.Put32(b, 4, NumberOfBlocks);
            b[8] = (byte)(((int)FormatType << 2) | (FormatSubType & 0x03));
            ByteOrder.Put24(b, 9, Parameter);
            return b;
        }
    }
}
