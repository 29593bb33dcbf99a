using System;
using System.ComponentModel;
using System.IO;

using Valvidor.Burner;
using Valvidor.Logging;
using Valvidor.Utils;

namespace Valvidor.DiskImage
{
    /// <summary>
    /// The user data of a disk's data track, 2048 bytes a sector, read from the disk in a drive
    /// or from an image file. It is burned to the disk in a drive as one Mode 1 data track, or
    /// written to an image file (.iso and .bim alike). Both raise ProgressChanged on the thread
    /// that runs them.
    /// </summary>
    public abstract class DiskContents
    {
        /// <summary>
        /// The bytes of one sector of the track, and of the image file.
        /// </summary>
        public const int SectorSize = 2048;

        /// <summary>
        /// The sectors WriteFile reads and writes at a time.
        /// </summary>
        private const int SectorsPerWrite = 32;

        protected Logger m_logger;

        /// <summary>
        /// Raised with the percent done (0 to 100) and, as UserState, the ProgressText of the
        /// operation running.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        protected DiskContents(Logger l)
        {
            m_logger = l;
        }

        /// <summary>
        /// Names the contents in the log and the disk image.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The sectors of the track; known once Locate has succeeded.
        /// </summary>
        public abstract long SectorCount { get; }

        /// <summary>
        /// Finds the sectors to read; null when they can be read.
        /// </summary>
        protected abstract DiskOperationError Locate();

        /// <summary>
        /// Reads count sectors, from sector on, into buffer, which holds count * SectorSize
        /// bytes; null when all were read.
        /// </summary>
        protected abstract DiskOperationError ReadSectors(long sector, int count, IntPtr buffer);

        /// <summary>
        /// Burns the track to the disk in dest with options (the media's defaults when they are
        /// null or another media's).
        /// </summary>
        public DiskOperationError BurnDisk(Drive dest, DiskBurnOptions options)
        {
            DiskOperationError err = Locate();
            if (err != null)
            {
                return err;
            }
            if (SectorCount > dest.WritableCapacityInSectors)
            {
                return new BurnerError("the " + Name + " (" + SectorCount.ToString() + " sectors) is larger than the writable space on the disk ("
                    + dest.WritableCapacityInSectors.ToString() + " sectors)");
            }
            DiskBurnImage image = new DiskBurnImage(m_logger);
            image.AddTrack(new TrackBurnImage(TrackBurnImage.TrackType.Mode1Data, new ContentsDataSource(this)));

            ulong bytes;
            dest.ProgressChanged += new ProgressChangedEventHandler(DriveProgressChanged);
            err = dest.BurnDisk(options, image, out bytes);
            dest.ProgressChanged -= new ProgressChangedEventHandler(DriveProgressChanged);
            return err;
        }

        /// <summary>
        /// Writes every sector of the track to dest, in order from its current position.
        /// </summary>
        public unsafe DiskOperationError WriteFile(OsFileWriter dest)
        {
            DiskOperationError err = Locate();
            if (err != null)
            {
                return err;
            }
            ProgressText text = new ProgressText("Writing the image file", "Writing");
            byte[] buffer = new byte[SectorsPerWrite * SectorSize];
            int percent = -1;
            fixed (byte* p = buffer)
            {
                for (long sector = 0; sector < SectorCount; sector += SectorsPerWrite)
                {
                    int count = (int)Math.Min(SectorsPerWrite, SectorCount - sector);
                    int written;
                    Array.Clear(buffer, 0, buffer.Length);
                    err = ReadSectors(sector, count, (IntPtr)p);
                    if (err != null)
                    {
                        return err;
                    }
                    if (!dest.WriteData((IntPtr)p, count * SectorSize, out written))
                    {
                        return new DeviceIoctlError("WriteFile", (uint)dest.LastError);
                    }
                    int now = (int)((sector + count) * 100 / SectorCount);
                    if (now != percent)
                    {
                        percent = now;
                        OnProgress(new ProgressChangedEventArgs(percent, text));
                    }
                }
            }
            return null;
        }

        private void DriveProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            OnProgress(args);
        }

        private void OnProgress(ProgressChangedEventArgs args)
        {
            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The track's sectors as the data of a burn: read into the buffers of the burn's pool
        /// as the writer empties them. A failed read ends the burn with its message.
        /// </summary>
        private class ContentsDataSource : DataSource
        {
            private DiskContents m_contents;

            public ContentsDataSource(DiskContents contents)
            {
                m_contents = contents;
            }

            public override long SectorCount
            {
                get { return m_contents.SectorCount; }
            }

            public override string Name
            {
                get { return m_contents.Name; }
            }

            public override long SendData(WriteBufferPool pool, long start_sector, int sector_size, long lba)
            {
                for (long sector = start_sector; sector < SectorCount; )
                {
                    WriteBuffer w = pool.GetFreeBuffer();
                    int count = (int)Math.Min(SectorCount - sector, w.BufferSize / sector_size);
                    w.Zero();
                    DiskOperationError err = m_contents.ReadSectors(sector, count, w.BufferPtr);
                    if (err != null)
                    {
                        pool.ReturnBuffer(w);
                        throw new IOException("cannot read the " + Name + " - " + err.Message);
                    }
                    w.DataSize = count;
                    w.SectorSize = sector_size;
                    w.LogicalBlockAddress = lba + sector - start_sector;
                    w.SourceString = Name;
                    pool.SendBufferToDevice(w);
                    sector += count;
                }
                return SectorCount - start_sector;
            }
        }
    }
}
