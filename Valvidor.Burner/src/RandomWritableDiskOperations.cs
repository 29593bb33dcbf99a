using System;
using System.Collections.Generic;

using Valvidor.Scsi;

namespace Valvidor.Burner
{
    /// <summary>
    /// The media written in place from sector 0 at every burn once formatted: DVD-RAM, DVD+RW and
    /// BD-RE. A burn formats a disk that has not been formatted, then writes the image; an erase
    /// formats the disk again.
    /// </summary>
    public abstract class RandomWritableDiskOperations : DiskOperations
    {
        private string m_media;
        private int m_align;

        /// <summary>
        /// media names the media in errors; align is the DataGenerator's (16 for DVD's ECC
        /// blocks, 0 for Blu-ray).
        /// </summary>
        public RandomWritableDiskOperations(Drive d, string media, int align)
            : base(d)
        {
            m_media = media;
            m_align = align;
        }

        /// <summary>
        /// The current (formatted) or, before a format, the largest size.
        /// </summary>
        public override long CapacityInSectors
        {
            get
            {
                IList<CapacityDescriptor> caps;
                MyDevice.ReadFormatCapacities(true, out caps);
                return caps[0].NumberOfBlocks;
            }
        }

        public override long WritableCapacityInSectors
        {
            get { return CapacityInSectors; }
        }

        /// <summary>
        /// A burn overwrites the whole disk, so all of it remains.
        /// </summary>
        public override long RemainingCapacityInWritableSectors
        {
            get { return WritableCapacityInSectors; }
        }

        public override bool IsBurnSupported
        {
            get { return true; }
        }

        public override bool IsEraseSupported
        {
            get { return true; }
        }

        public override DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            bytes = 0;
            DiskOperationError doe = CheckSingleDataTrack(d, m_media);
            if (doe != null)
            {
                return doe;
            }

            IList<CapacityDescriptor> caps;
            Device.CommandStatus cs = MyDevice.ReadFormatCapacities(true, out caps);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }
            if (caps[0].DescType != CapacityDescriptor.DescriptorType.FormattedMedia)
            {
                doe = FormatForBurn(opts);
                if (doe != null)
                {
                    return doe;
                }
            }

            doe = m_drive.SetSpeed(opts.Speed);
            if (doe != null)
            {
                return doe;
            }
            return WriteDataTrack(d, 0, m_align, out bytes);
        }

        /// <summary>
        /// Formats a disk that has not been formatted, before the burn.
        /// </summary>
        protected abstract DiskOperationError FormatForBurn(DiskBurnOptions opts);
    }
}
