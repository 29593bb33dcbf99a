using System;

namespace Valvidor.Scsi
{
    /// <summary>
    /// The reply of READ DISC INFORMATION (51h), read field by field from the MMC byte layout.
    /// A new object (as a failed read gives) reads as an empty disc.
    /// </summary>
    public class DiskInformation
    {
        /// <summary>
        /// Disc status, byte 2 bits 1-0. Unformatted has no MMC code: Device reports it for a
        /// blank BD-RE or DVD-RAM whose format capacities say the medium is unformatted.
        /// </summary>
        public enum DiskStatusType
        {
            Empty = 0,
            Incomplete = 1,
            Complete = 2,
            Other = 3,
            Unformatted = 4
        }

        /// <summary>
        /// State of the last session, byte 2 bits 3-2.
        /// </summary>
        public enum SessionStateType
        {
            Empty = 0,
            Incomplete = 1,
            Damaged = 2,
            Complete = 3
        }

        /// <summary>
        /// The reply size Device asks for.
        /// </summary>
        internal const int Length = 34;

        private byte[] m_data;
        private bool m_cd;
        private bool m_unformatted;

        public DiskInformation()
        {
            m_data = new byte[Length];
        }

        /// <summary>
        /// On CD media (cd true) the lead-in and lead-out addresses are CD times.
        /// </summary>
        internal DiskInformation(byte[] data, bool cd)
        {
            m_data = data;
            m_cd = cd;
        }

        internal void SetUnformatted()
        {
            m_unformatted = true;
        }

        public DiskStatusType DiskStatus
        {
            get { return m_unformatted ? DiskStatusType.Unformatted : (DiskStatusType)(m_data[2] & 0x03); }
        }

        public SessionStateType SessionState
        {
            get { return (SessionStateType)((m_data[2] >> 2) & 0x03); }
        }

        public bool Erasable
        {
            get { return (m_data[2] & 0x10) != 0; }
        }

        public byte FirstTrackNumber
        {
            get { return m_data[3]; }
        }

        public ushort NumberOfSessions
        {
            get { return (ushort)((m_data[9] << 8) | m_data[4]); }
        }

        public ushort FirstTrackInLastSession
        {
            get { return (ushort)((m_data[10] << 8) | m_data[5]); }
        }

        public ushort LastTrackInLastSession
        {
            get { return (ushort)((m_data[11] << 8) | m_data[6]); }
        }

        /// <summary>
        /// Bytes 16-19. On a blank CD this is where the lead-in, and the CD-Text in it, begins.
        /// </summary>
        public MinuteSecondFrame LastSessionLeadInStartAddress
        {
            get { return Address(16); }
        }

        /// <summary>
        /// Bytes 20-23: the last address the lead-out can start at, so the disc's capacity.
        /// </summary>
        public LogicalBlockAddress LastPossibleLeadoutStartAddress
        {
            get { return new LogicalBlockAddress(Address(20).LogicalBlockAddress); }
        }

        private MinuteSecondFrame Address(int offset)
        {
            if (m_cd)
            {
                return new MinuteSecondFrame(m_data[offset + 1] * 4500 + m_data[offset + 2] * 75 + m_data[offset + 3]);
            }
            return MinuteSecondFrame.FromLogicalBlockAddress(ByteOrder.Get32(m_data, offset));
        }
    }
}
