using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Valvidor.Scsi;

namespace Valvidor.Burner.DVDRam
{
    /// <summary>
    /// DVD-RAM media, formatted with FORMAT UNIT type 00h.
    /// </summary>
    class DVDRamDiskOperations : RandomWritableDiskOperations
    {
        public DVDRamDiskOperations(Drive d)
            : base(d, "DVD-RAM", 16)
        {
        }

        /// <summary>
        /// Formats the disk; a full erase certifies it as well.
        /// </summary>
        public override DiskOperationError Erase(Drive.EraseType et)
        {
            return Format(et == Drive.EraseType.Full);
        }

        public override DiskBurnOptions GetDefaultBurnOptions()
        {
            return new DVDRamDiskBurnOptions(GetDefaultSpeed(SpeedInfo.SpeedMediaType.DVD));
        }

        /// <summary>
        /// Null when the dialog is cancelled.
        /// </summary>
        public override DiskBurnOptions GetBurnOptions(DiskBurnOptions options)
        {
            DVDRamBurnOptionsForm dlg = new DVDRamBurnOptionsForm(m_drive, (DVDRamDiskBurnOptions)options);
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return dlg.Options;
        }

        /// <summary>
        /// A new disk is formatted without certification.
        /// </summary>
        protected override DiskOperationError FormatForBurn(DiskBurnOptions opts)
        {
            return Format(false);
        }

        /// <summary>
        /// FORMAT UNIT type 00h over the disk's blocks, in 2048-byte sectors; certify clears DCRT.
        /// </summary>
        private DiskOperationError Format(bool certify)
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
            fpl.DCRT = (byte)(certify ? 0 : 1);
            fpl.FormatType = FormatParameterList.UnitFormatType.FormatMedia;
            fpl.NumberOfBlocks = caps[0].NumberOfBlocks;
            fpl.Parameter = 0x800;
            return m_drive.FormatUnit(fpl);
        }
    }
}
