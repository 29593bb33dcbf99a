using System;
using System.Collections.Generic;

using Valvidor.Scsi;

namespace Valvidor.Burner.DVDplus
{
    /// <summary>
    /// Rewritable DVD+RW media, formatted with FORMAT UNIT type 26h. Quick and full erase alike
    /// format the disk anew.
    /// </summary>
    class DVDPlusRWDiskOperations : RandomWritableDiskOperations
    {
        public DVDPlusRWDiskOperations(Drive d)
            : base(d, "DVD+RW", 16)
        {
        }

        public override DiskOperationError Erase(Drive.EraseType et)
        {
            return Format();
        }

        public override DiskBurnOptions GetDefaultBurnOptions()
        {
            return new DVDPlusRWDiskBurnOptions(GetDefaultSpeed(SpeedInfo.SpeedMediaType.DVD));
        }

        /// <summary>
        /// DVD+RW has no options dialog; the options stay as they are.
        /// </summary>
        public override DiskBurnOptions GetBurnOptions(DiskBurnOptions options)
        {
            return options;
        }

        /// <summary>
        /// Closes the session after the burn, which ends a format still running in the
        /// background.
        /// </summary>
        public override DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            DiskOperationError doe = base.BurnDisk(opts, d, out bytes);
            if (doe != null)
            {
                return doe;
            }
            return m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
        }

        protected override DiskOperationError FormatForBurn(DiskBurnOptions opts)
        {
            return Format();
        }

        /// <summary>
        /// FORMAT UNIT type 26h over the blocks the drive offers for it.
        /// </summary>
        private DiskOperationError Format()
        {
            IList<CapacityDescriptor> caps;
            Device.CommandStatus cs = MyDevice.ReadFormatCapacities(true, out caps);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            FormatParameterList fpl = new FormatParameterList();
            fpl.IMMED = 1;
            fpl.FOV = 1;
            fpl.FormatType = FormatParameterList.UnitFormatType.DVDPlusRWFull;
            fpl.NumberOfBlocks = caps[0].NumberOfBlocks;
            foreach (CapacityDescriptor c in caps)
            {
                if (c.FormatType == FormatParameterList.UnitFormatType.DVDPlusRWFull)
                {
                    fpl.NumberOfBlocks = c.NumberOfBlocks;
                }
            }
            return m_drive.FormatUnit(fpl);
        }
    }
}
