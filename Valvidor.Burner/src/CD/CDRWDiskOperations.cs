using System;

using Valvidor.Scsi;

namespace Valvidor.Burner.CD
{
    /// <summary>
    /// Rewritable CD-RW media: burned as CD-R is, erased with BLANK, and erased before the burn
    /// when the options ask for it.
    /// </summary>
    public class CDRWDiskOperations : CDRDiskOperations
    {
        public CDRWDiskOperations(Drive d)
            : base(d)
        {
        }

        /// <summary>
        /// Any CD-RW can be burned, a finalized one after an erase.
        /// </summary>
        public override bool IsBurnSupported
        {
            get { return true; }
        }

        public override bool IsEraseSupported
        {
            get { return true; }
        }

        /// <summary>
        /// BLANK in the background, of the last session's table of contents for a quick erase and
        /// of the entire disk for a full one, then waits for the drive with progress.
        /// </summary>
        public override DiskOperationError Erase(Drive.EraseType et)
        {
            DiskOperationError doe = m_drive.MakeDriveReady();
            if (doe != null)
            {
                return doe;
            }
            Device.BlankType type = (et == Drive.EraseType.Full) ? Device.BlankType.Entire : Device.BlankType.MinimalOnlyFirstSessionTrackUnclosed;
            Device.CommandStatus cs = MyDevice.Blank(true, type, 0);
            if (cs == Device.CommandStatus.Success)
            {
                cs = m_drive.WaitForDeviceReady(true);
            }
            return CreateErrorObject(cs);
        }

        /// <summary>
        /// The CD-R defaults, erasing first when the disk is finalized, which only an erase makes
        /// writable again.
        /// </summary>
        public override DiskBurnOptions GetDefaultBurnOptions()
        {
            CDR_RWDiskBurnOptions opts = (CDR_RWDiskBurnOptions)base.GetDefaultBurnOptions();
            DiskInformation di;
            if (MyDevice.ReadDiskInformation(out di) == Device.CommandStatus.Success)
            {
                opts.EraseFirst = (di.DiskStatus == DiskInformation.DiskStatusType.Complete);
            }
            return opts;
        }

        /// <summary>
        /// Erases the disk (quick) first when EraseFirst is set.
        /// </summary>
        public override DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            bytes = 0;
            if (((CDR_RWDiskBurnOptions)opts).EraseFirst)
            {
                DiskOperationError doe = m_drive.Erase(Drive.EraseType.Quick);
                if (doe != null)
                {
                    return doe;
                }
            }
            return base.BurnDisk(opts, d, out bytes);
        }
    }
}
