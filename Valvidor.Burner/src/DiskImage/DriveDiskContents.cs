/*
 * Locate walks the disk's tracks to find the first readable data track and keeps where it starts
 * and how many sectors it has. ReadSectors then reads sectors counted from that start, so Locate
 * has to succeed before any read. Each read is split into READ(10) commands no larger than the
 * device's maximum transfer length.
 */
using System;

using Valvidor.Burner;
using Valvidor.Logging;
using Valvidor.Scsi;

namespace Valvidor.DiskImage
{
    /// <summary>
    /// The first data track of the disk in a drive, read with READ(10). READ TRACK INFORMATION
    /// gives where the track starts and how long it is, READ CAPACITY the last block that can be
    /// read.
    /// </summary>
    public class DriveDiskContents : DiskContents
    {
        private Drive m_drive;
        /// <summary>
        /// The track's first block address and sector count, set by Locate; both stay 0 until it
        /// succeeds.
        /// </summary>
        private long m_start;
        private long m_count;

        public DriveDiskContents(Logger l, Drive src)
            : base(l)
        {
            m_drive = src;
        }

        public override string Name
        {
            get { return "disk in drive '" + m_drive.Device.Name + "'"; }
        }

        public override long SectorCount
        {
            get { return m_count; }
        }

        protected override DiskOperationError Locate()
        {
            Device dev = m_drive.Device;
            DiskInformation info;
            int last;
            int length;
            Device.CommandStatus cs = dev.ReadDiskInformation(out info);
            if (cs != Device.CommandStatus.Success)
            {
                return Drive.CreateErrorObject(cs, dev);
            }
            cs = dev.ReadCapacity(out last, out length);
            if (cs != Device.CommandStatus.Success)
            {
                return Drive.CreateErrorObject(cs, dev);
            }
            // The first track that is a data track, is not blank and has readable sectors is the
            // one used; later tracks are never looked at.
            for (uint number = info.FirstTrackNumber; number <= info.LastTrackInLastSession; number++)
            {
                TrackInformation track;
                cs = dev.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, number, out track);
                if (cs != Device.CommandStatus.Success)
                {
                    return Drive.CreateErrorObject(cs, dev);
                }
                // Bit 2 of the track mode marks a data track.
                long count = Math.Min(track.TrackSize, last + 1L - track.TrackStartAddress);
                // count is cut to the blocks READ CAPACITY says can be read: with start 100,
                // TrackSize 500 and last block 399, count is min(500, 400 - 100) = 300.
                if ((track.TrackMode & 0x04) != 0 && !track.Blank && count > 0)
                {
                    m_start = track.TrackStartAddress;
                    m_count = count;
                    if (m_logger != null)
                    {
                        m_logger.LogMessage(new UserMessage(UserMessage.Category.Information, 0,
                            "The data track of the " + Name + " holds " + m_count.ToString() + " sectors"));
                    }
                    return null;
                }
            }
            // Reached when every track of the disk is audio or blank, or lies past the last
            // readable block.
            return new BurnerError("the " + Name + " holds no data track");
        }

        /// <summary>
        /// As many READ(10) commands as the drive's transfer length needs.
        /// </summary>
        protected override DiskOperationError ReadSectors(long sector, int count, IntPtr buffer)
        {
            Device dev = m_drive.Device;
            // most is never below 1, so a transfer length under 2048 bytes still reads one sector
            // per command. With 65536 bytes, most is 32, and a count of 70 is read as 32, 32 and
            // 6.
            int most = Math.Max(1, dev.MaximumTransferLength / SectorSize);
            for (int done = 0; done < count; )
            {
                int n = Math.Min(most, count - done);
                // sector is counted from the track start, so m_start is added to it; each chunk
                // lands done * 2048 bytes into the buffer.
                Device.CommandStatus cs = dev.Read((int)(m_start + sector + done), n, buffer + done * SectorSize, n * SectorSize);
                if (cs != Device.CommandStatus.Success)
                {
                    return Drive.CreateErrorObject(cs, dev);
                }
                done += n;
            }
            return null;
        }
    }
}
