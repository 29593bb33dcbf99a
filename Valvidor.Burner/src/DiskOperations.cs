using System;
using System.Collections.Generic;

using Valvidor.Logging;
using Valvidor.Scsi;

namespace Valvidor.Burner
{
    /// <summary>
    /// What a Drive does with the media in it: one subclass for each kind of media, which
    /// Drive.Initialize picks by the drive's current profile and the Drive's members forward to.
    /// </summary>
    public abstract class DiskOperations
    {
        protected Drive m_drive;

        public DiskOperations(Drive d)
        {
            m_drive = d;
        }

        protected Device MyDevice
        {
            get { return m_drive.Device; }
        }

        /// <summary>
        /// The device's logger; may be null.
        /// </summary>
        protected Logger MyLogger
        {
            get { return m_drive.Device.GetLogger(); }
        }

        /// <summary>
        /// The sectors of the medium.
        /// </summary>
        public abstract long CapacityInSectors { get; }

        /// <summary>
        /// The sectors a burn can fill.
        /// </summary>
        public abstract long WritableCapacityInSectors { get; }

        /// <summary>
        /// The sectors a burn can still fill, after what is recorded.
        /// </summary>
        public abstract long RemainingCapacityInWritableSectors { get; }

        public abstract bool IsBurnSupported { get; }

        public abstract bool IsEraseSupported { get; }

        public abstract DiskOperationError Erase(Drive.EraseType et);

        public abstract DiskBurnOptions GetDefaultBurnOptions();

        /// <summary>
        /// Lets the user edit the options; the media's own options class goes in and out.
        /// </summary>
        public abstract DiskBurnOptions GetBurnOptions(DiskBurnOptions options);

        /// <summary>
        /// Burns the image; bytes tells how much was sent.
        /// </summary>
        public abstract DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes);

        protected DiskOperationError CreateErrorObject(Device.CommandStatus cs)
        {
            return Drive.CreateErrorObject(cs, MyDevice);
        }

        protected DiskOperationError NotSupported(string op)
        {
            return new BurnerError("the operation '" + op + "' is not supported for the media in the drive");
        }

        /// <summary>
        /// The fastest write speed the drive offers for the medium; the drive's fastest when it
        /// reports none.
        /// </summary>
        protected SpeedInfo GetDefaultSpeed(SpeedInfo.SpeedMediaType type)
        {
            IList<SpeedInfo> speeds = m_drive.GetWriteSpeeds(type);
            return (speeds.Count > 0) ? speeds[0] : new SpeedInfo(type, 0);
        }

        /// <summary>
        /// The error for an image that is not one data track, the only kind DVD and Blu-ray
        /// media take; null for one data track.
        /// </summary>
        protected DiskOperationError CheckSingleDataTrack(DiskBurnImage d, string media)
        {
            if (d.TrackCount != 1)
            {
                return new BurnerError("cannot write " + d.TrackCount + " tracks to a " + media + " media, it only supports a single track");
            }
            if (d.ContainsAudio)
            {
                return new BurnerError("cannot write audio tracks to a " + media + " media, it only supports data tracks");
            }
            return null;
        }

        /// <summary>
        /// Writes the image's one data track from lba on and has the drive record its buffer.
        /// With align 16 (DVD) the writes cover whole ECC blocks; with 0 (Blu-ray) they are not
        /// aligned. bytes counts the image's sectors.
        /// </summary>
        protected DiskOperationError WriteDataTrack(DiskBurnImage d, long lba, int align, out ulong bytes)
        {
            d.StartSector = lba;
            d.TargetMedia = DiskBurnImage.DiskTargetType.DVD_BD_HVDVD;
            DataGenerator dg = new DataGenerator(MyLogger, 64, MyDevice.MaximumTransferLength, align, 0, (align > 0) ? 2048 : 0);
            dg.AddSource("data", d[0], lba, d[0].DataToSend);
            DiskOperationError doe = m_drive.SendData(dg, d, true);
            bytes = 0;
            if (doe != null)
            {
                return doe;
            }
            bytes = (ulong)d.LengthSectors * 2048;
            return m_drive.SynchronizeCache(true);
        }
    }
}
