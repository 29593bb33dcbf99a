using System;

namespace Valvidor.Scsi
{
    /// <summary>
    /// A sector address on the disc, counted in sectors from logical block 0.
    /// </summary>
    public class LogicalBlockAddress
    {
        private long m_sectors;

        public LogicalBlockAddress(long sectors)
        {
            m_sectors = sectors;
        }

        /// <summary>
        /// The number of sectors before this address, which is the address itself.
        /// </summary>
        public long SectorCount
        {
            get { return m_sectors; }
        }

        public override string ToString()
        {
            return m_sectors.ToString();
        }
    }

    /// <summary>
    /// A CD time in minutes, seconds and frames (75 frames a second). The frame count is
    /// absolute: 00:02:00 (150 frames) is logical block 0, and times from 90:00:00 on lie in the
    /// lead-in, before block 0 (LBA = frames - 450150).
    /// </summary>
    public class MinuteSecondFrame
    {
        private long m_frames;
        private long m_lba;

        public MinuteSecondFrame(long frames)
        {
            m_frames = frames;
            m_lba = (frames >= 90 * 4500) ? frames - 450150 : frames - 150;
        }

        /// <summary>
        /// An address given as a block number where the medium has no CD time (DVD, Blu-ray).
        /// </summary>
        internal static MinuteSecondFrame FromLogicalBlockAddress(long lba)
        {
            MinuteSecondFrame msf = new MinuteSecondFrame(lba + 150);
            msf.m_lba = lba;
            return msf;
        }

        public long Minutes
        {
            get { return m_frames / 4500; }
        }

        public byte Seconds
        {
            get { return (byte)(m_frames / 75 % 60); }
        }

        public byte Frames
        {
            get { return (byte)(m_frames % 75); }
        }

        public long LogicalBlockAddress
        {
            get { return m_lba; }
        }

        public override string ToString()
        {
            return Minutes.ToString("00") + ":" + Seconds.ToString("00") + ":" + Frames.ToString("00");
        }
    }
}
