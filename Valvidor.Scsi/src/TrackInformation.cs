using System;

namespace Valvidor.Scsi
{
    /// <summary>
    /// The reply of READ TRACK INFORMATION (52h), read field by field from the MMC byte layout.
    /// </summary>
    public class TrackInformation
    {
        /// <summary>
        /// The reply size Device asks for.
        /// </summary>
        internal const int Length = 40;

        private byte[] m_data;

        public TrackInformation()
        {
            m_data = new byte[Length];
        }

        internal TrackInformation(byte[] data)
        {
            m_data = data;
        }

        public ushort TrackNumber
        {
            get { return (ushort)((m_data[32] << 8) | m_data[2]); }
        }

        public ushort SessionNumber
        {
            get { return (ushort)((m_data[33] << 8) | m_data[3]); }
        }

        /// <summary>
        /// Byte 5 bits 3-0, the CD control nibble: bit 2 set for a data track, clear for audio.
        /// </summary>
        public byte TrackMode
        {
            get { return (byte)(m_data[5] & 0x0f); }
        }

        /// <summary>
        /// Byte 6 bit 6: nothing is recorded in the track.
        /// </summary>
        public bool Blank
        {
            get { return (m_data[6] & 0x40) != 0; }
        }

        /// <summary>
        /// Byte 6 bits 3-0: 1 for mode 1 data, 2 for mode 2, 0Fh when unknown.
        /// </summary>
        public byte DataMode
        {
            get { return (byte)(m_data[6] & 0x0f); }
        }

        public bool NWA_V
        {
            get { return (m_data[7] & 0x01) != 0; }
        }

        public int TrackStartAddress
        {
            get { return ByteOrder.Get32(m_data, 8); }
        }

        public int NextWritableAddress
        {
            get { return ByteOrder.Get32(m_data, 12); }
        }

        public int FreeBlocks
        {
            get { return ByteOrder.Get32(m_data, 16); }
        }

        public int TrackSize
        {
            get { return ByteOrder.Get32(m_data, 24); }
        }
    }
}
