using System;
using System.Collections.Generic;

using Valvidor.Scsi;

namespace Valvidor.Burner.DVDplus
{
    /// <summary>
    /// Write-once DVD+R media: one data track a session, written at the next writable address;
    /// the session is closed for another to follow, or the disk finalized.
    /// </summary>
    class DVDPlusRDiskOperations : DiskOperations
    {
        public DVDPlusRDiskOperations(Drive d)
            : base(d)
        {
        }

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
        /// The free blocks after the next writable address; 0 on a finalized disk.
        /// </summary>
        public override long RemainingCapacityInWritableSectors
        {
            get
            {
                TrackInformation ti;
                if (MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 0xff, out ti) != Device.CommandStatus.Success)
                {
                    return 0;
                }
                return ti.FreeBlocks;
            }
        }

        /// <summary>
        /// A blank or appendable disk can be burned.
        /// </summary>
        public override bool IsBurnSupported
        {
            get
            {
                DiskInformation di;
                return MyDevice.ReadDiskInformation(out di) == Device.CommandStatus.Success
                    && (di.DiskStatus == DiskInformation.DiskStatusType.Empty || di.DiskStatus == DiskInformation.DiskStatusType.Incomplete);
            }
        }

        public override bool IsEraseSupported
        {
            get { return false; }
        }

        public override DiskOperationError Erase(Drive.EraseType et)
        {
            return NotSupported("erase");
        }

        /// <summary>
        /// A single session that finalizes the disk.
        /// </summary>
        public override DiskBurnOptions GetDefaultBurnOptions()
        {
            return new DVDPlusRDiskBurnOptions(GetDefaultSpeed(SpeedInfo.SpeedMediaType.DVD), false, DVDPlusRDiskBurnOptions.LayerBreakType.Automatic, 0);
        }

        /// <summary>
        /// DVD+R has no options dialog; the options stay as they are.
        /// </summary>
        public override DiskBurnOptions GetBurnOptions(DiskBurnOptions options)
        {
            return options;
        }

        /// <summary>
        /// Writes the track at the next writable address, closes it, and closes the session
        /// (multi-session) or finalizes the disk. The layer break options apply to double layer
        /// disks, which the writes here do not tell apart.
        /// </summary>
        public override DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            bytes = 0;
            DVDPlusRDiskBurnOptions plusopts = (DVDPlusRDiskBurnOptions)opts;
            DiskOperationError doe = CheckSingleDataTrack(d, "DVD+R");
            if (doe != null)
            {
                return doe;
            }

            DiskInformation di;
            Device.CommandStatus cs = MyDevice.ReadDiskInformation(out di);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }
            if (di.DiskStatus == DiskInformation.DiskStatusType.Complete)
            {
                return new BurnerError("Cannot burn this DVD+R disk, it has already been finalized");
            }

            TrackInformation ti;
            cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 0xff, out ti);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }
            if (!ti.NWA_V)
            {
                return new BurnerError("Cannot burn this DVD+R disk, cannot find next writable sector for the disk");
            }

            doe = m_drive.SetSpeed(plusopts.Speed);
            if (doe != null)
            {
                return doe;
            }
            doe = WriteDataTrack(d, ti.NextWritableAddress, 16, out bytes);
            if (doe != null)
            {
                return doe;
            }
            doe = m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseTrack, ti.TrackNumber);
            if (doe != null)
            {
                return doe;
            }
            if (plusopts.IsMultiSession)
            {
                return m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
            }
            return m_drive.CloseTrackSession(Device.CloseTrackSessionType.FinalizeDisc, 0);
        }
    }
}
