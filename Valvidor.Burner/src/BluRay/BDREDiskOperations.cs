using System;
using System.Collections.Generic;

using Valvidor.Scsi;

namespace Valvidor.Burner.BluRay
{
    /// <summary>
    /// Rewritable BD-RE media, formatted with spare areas (FORMAT UNIT type 30h).
    /// </summary>
    class BDREDiskOperations : RandomWritableDiskOperations
    {
        public BDREDiskOperations(Drive d)
            : base(d, "BD-RE", 0)
        {
        }

        /// <summary>
        /// The formatted size; for a disk not yet formatted, the size the default format will
        /// leave.
        /// </summary>
        public override long WritableCapacityInSectors
        {
            get
            {
                IList<CapacityDescriptor> caps;
                MyDevice.ReadFormatCapacities(true, out caps);
                if (caps[0].DescType == CapacityDescriptor.DescriptorType.Unformatted)
                {
                    return DefaultFormatSize;
                }
                return caps[0].NumberOfBlocks;
            }
        }

        /// <summary>
        /// Formats the disk to the default size, keeping the known defects for a quick erase and
        /// rescanning for defects for a full one.
        /// </summary>
        public override DiskOperationError Erase(Drive.EraseType et)
        {
            return Format(DefaultFormatSize, (byte)((et == Drive.EraseType.Full) ? 2 : 3));
        }

        /// <summary>
        /// The default size, with the middle of the three spare areas the drive offers.
        /// </summary>
        public override DiskBurnOptions GetDefaultBurnOptions()
        {
            return new BDREDiskBurnOptions(GetDefaultSpeed(SpeedInfo.SpeedMediaType.BD), DefaultFormatSize);
        }

        /// <summary>
        /// BD-RE has no options dialog; the options stay as they are.
        /// </summary>
        public override DiskBurnOptions GetBurnOptions(DiskBurnOptions options)
        {
            return options;
        }

        /// <summary>
        /// A new disk is formatted to the options' number of blocks with a scan for defects, the
        /// one format it takes.
        /// </summary>
        protected override DiskOperationError FormatForBurn(DiskBurnOptions opts)
        {
            return Format(((BDREDiskBurnOptions)opts).NumberOfBlocks, 2);
        }

        private long DefaultFormatSize
        {
            get
            {
                long small, middle, large;
                m_drive.GetBDRELogicalDiskSizes(out small, out middle, out large);
                return middle;
            }
        }

        /// <summary>
        /// FORMAT UNIT type 30h to blocks user blocks; the sub type chooses how defects are
        /// handled.
        /// </summary>
        private DiskOperationError Format(long blocks, byte subtype)
        {
            FormatParameterList fpl = new FormatParameterList();
            fpl.IMMED = 1;
            fpl.FOV = 1;
            fpl.FormatType = FormatParameterList.UnitFormatType.BDRE;
            fpl.FormatSubType = subtype;
            fpl.NumberOfBlocks = (uint)blocks;
            return m_drive.FormatUnit(fpl);
        }
    }
}
