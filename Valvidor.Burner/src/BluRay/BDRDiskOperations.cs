/*
 * Implements BD-R disk operations for a Drive: capacity queries, default and dialog-edited burn
 * options, and a single-track data burn, with erase reported as unsupported. BurnDisk reads the
 * disk information to decide where to write. An incomplete disk must match the drive's current
 * recording profile and supplies the next writable address of its last session. On the other
 * accepted status the disk may first be formatted when spares are requested. After writing it
 * flushes the cache and closes the track, then either closes the session or finalizes the disc,
 * according to the options.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Valvidor.Logging;
using Valvidor.Scsi;
using System.Windows.Forms;

namespace Valvidor.Burner.BluRay
{
    class BDRDiskOperations : DiskOperations
    {
        public BDRDiskOperations(Drive d) : base(d)
        {
        }

        /// <summary>
        /// Takes the block count from the first READ FORMAT CAPACITIES descriptor when that
        /// descriptor describes formatted or unformatted media. If the command fails, or the first
        /// descriptor is of another type, it falls back to a fixed sector count.
        /// </summary>
        public override long CapacityInSectors
        {
          get
          {
            IList<CapacityDescriptor> caps;
            if (MyDevice.ReadFormatCapacities(true, out caps) != Device.CommandStatus.Success)
            {
                return 11826176L;
            }
            if (caps[0].DescType == CapacityDescriptor.DescriptorType.FormattedMedia
                || caps[0].DescType == CapacityDescriptor.DescriptorType.Unformatted)
            {
                return caps[0].NumberOfBlocks;
            }
            return 11826176L;
          }
        }

        public override long WritableCapacityInSectors
        {
            get
            {
                return this.CapacityInSectors;
            }
        }
        /// <summary>
        /// An empty disk reports the whole writable capacity. An incomplete disk reports the free
        /// blocks of the last track in the last session. Any other status, or a failed read, leaves
        /// the result at 0.
        /// </summary>
        public override long RemainingCapacityInWritableSectors
        {
            get
            {
                long remaining = 0;
                DiskInformation di;
                TrackInformation ti;

                if (MyDevice.ReadDiskInformation(out di) == Device.CommandStatus.Success)
                {
                    if (di.DiskStatus == DiskInformation.DiskStatusType.Empty)
                    {
                        remaining = this.WritableCapacityInSectors;
                    }
                    else if (di.DiskStatus == DiskInformation.DiskStatusType.Incomplete)
                    {
                        if (MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber,
                            di.LastTrackInLastSession, out ti) == Device.CommandStatus.Success)
                        {
                            remaining = ti.FreeBlocks;
                        }
                    }
               }
               return remaining;
            }
        }

        public override bool IsBurnSupported { get { return true; } }
        public override bool IsEraseSupported { get { return false; } }

        /// <summary>
        /// Matches IsEraseSupported returning false: every erase request is answered by
        /// NotSupported.
        /// </summary>
        public override DiskOperationError Erase(Drive.EraseType et)
        {
            return this.NotSupported("Erase");
        }

        /// <summary>
        /// Defaults to sequential recording with multi-session and spares on. The block count is
        /// the usable size only when GetBDRLogicalDiskSizes returns null; otherwise it stays 0.
        /// </summary>
        public override DiskBurnOptions GetDefaultBurnOptions()
        {
            SpeedInfo sp = this.GetDefaultSpeed(SpeedInfo.SpeedMediaType.BD);
            BDRDiskBurnOptions.BurnType type = BDRDiskBurnOptions.BurnType.SequentialRecordingMode;
            bool multi = true;
            bool useSpares = true;
            long blocks = 0;

            long l0max, l1max, usable;
            if (m_drive.GetBDRLogicalDiskSizes(out l0max, out l1max, out usable) == null)
                blocks = usable;

            return new BDRDiskBurnOptions(sp, type, multi, useSpares, blocks);
        }

        /// <summary>
        /// Shows the dialog modally and disposes of it afterwards. On any result other than OK, the
        /// same options object passed in is returned.
        /// </summary>
        public override DiskBurnOptions GetBurnOptions(DiskBurnOptions options)
        {
            using (BDRBurnOptionsForm dlg = new BDRBurnOptionsForm(m_drive, (BDRDiskBurnOptions)options))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return options;
                }
                return dlg.Options;
            }
        }

        /// <summary>
        /// Refuses images with anything other than exactly one track, or with audio. It then
        /// chooses the start address from the disk status. lba and trackno stay at 0 and 1 unless
        /// the incomplete-disk path replaces them.
        /// </summary>
        public override DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            bytes = 0;
            DiskOperationError doe;
            Device.CommandStatus cs;
            BDRDiskBurnOptions bdropts = (BDRDiskBurnOptions)opts;
            ushort trackno;

            if (d.TrackCount != 1)
                return new BurnerError("multiple tracks targeted at a BD-R media, BD-R only supports a single track");
            if (d.ContainsAudio)
                return new BurnerError("cannot write audio tracks to a BD-R media, BD-R only supports data tracks");

            DiskInformation di;
            cs = MyDevice.ReadDiskInformation(out di);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            long lba = 0;
            trackno = 1;

            // A finalized disk or an unrecognized status is refused before any drive state is
            // changed.
            if (di.DiskStatus == DiskInformation.DiskStatusType.Complete)
            {
                return new BurnerError("Cannot burn this BD-R disk, it has already been finalized");
            }
            else if (di.DiskStatus == DiskInformation.DiskStatusType.Other)
            {
                return new BurnerError("Cannot burn this BD-R disk, cannot determine the disk status");
            }
            else if (di.DiskStatus == DiskInformation.DiskStatusType.Incomplete)
            {
                // We can check against what the drive is using (the drive profile 42h RRM, 41h SRM)
                // against what the user selected (BDRDiskBurnOptions.Type)
                if (m_drive.CurrentProfile == Drive.SupportedProfiles.BD_R_RANDOM_RECORDING
                    && bdropts.Type == BDRDiskBurnOptions.BurnType.SequentialRecordingMode)
                {
                    // An incomplete disk keeps its recording mode, so the drive's current profile
                    // must agree with the requested BurnType. Otherwise the burn stops before
                    // anything is written.
                    return new BurnerError("Canont burn this BD-R disk, requesting Sequential burn mode on a disk already burned with Random mode");
                }
                else if (m_drive.CurrentProfile == Drive.SupportedProfiles.BD_R_SEQUENTIAL_RECORDING
                         && bdropts.Type == BDRDiskBurnOptions.BurnType.RandomRecordingMode)
                {
                    return new BurnerError("Canont burn this BD-R disk, requesting Random burn mode on a disk already burned with Sequential mode");
                }

                doe = this.EnsureDiskIsReady();
                if (doe != null)
                    return doe;

                // get track information for first track in last session
                // assume only one track in the last session
                TrackInformation ti;
                cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber,
                                                   di.FirstTrackInLastSession, out ti);
                if (cs != Device.CommandStatus.Success)
                {
                    return CreateErrorObject(cs);
                }
                // When NWA_V is false there is no address to append at, so the burn stops here.
                if (!ti.NWA_V)
                {
                    return new BurnerError("Cannot burn this BD-R disk, cannot find next writable sector for the disk");
                }

                // set address to burn this session to
                lba = ti.NextWritableAddress;
                // The track number is kept for the close-track command after the write.
                trackno = ti.TrackNumber;
            }
            else
            {
                // On the remaining status the disk is formatted only when spares are requested;
                // without spares, writing starts at LBA 0 on the unformatted disk.
                if (bdropts.UseSpares)
                {
                    doe = this.Format(bdropts);
                    if (doe != null)
                        return doe;
                }
            }

            // Speed is set after any formatting and before the data transfer.
            doe = m_drive.SetSpeed(bdropts.Speed);
            if (doe != null)
                return doe;

            d.StartSector = lba;
            d.TargetMedia = DiskBurnImage.DiskTargetType.DVD_BD_HVDVD;

            DataGenerator dg = new DataGenerator(MyDevice.GetLogger(),
                                                    64,
                                                    MyDevice.MaximumTransferLength, 0, 0, 0);
            // A single source feeds track 0's data from lba, the same address stored in
            // StartSector above.
            dg.AddSource("data", d[0], lba, d[0].DataToSend);

            doe = m_drive.SendData(dg, d, true);
            if (doe != null)
                return doe;
            // Counts whole 2048-byte sectors of the image, e.g. 1000 sectors add 2,048,000. The
            // count is set before the flush and close steps, so it is already nonzero if those
            // fail.
            bytes += (ulong)d.LengthSectors * 2048;

            // The cache is flushed before the track is closed, so the close follows the drive
            // writing its buffered data.
            doe = m_drive.SynchronizeCache(true);
            if (doe != null)
                return doe;

            doe = m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseTrack, trackno);
            if (doe != null)
                return doe;

            // Finalize the disk, or only close the session for multi-session
            Device.CloseTrackSessionType type = Device.CloseTrackSessionType.FinalizeDisc;
            // With IsMultiSession only the session is closed and the disc stays appendable.
            // Otherwise the disc is finalized, and a later BurnDisk stops at the Complete check.
            if (bdropts.IsMultiSession)
                type = Device.CloseTrackSessionType.CloseSession;
            doe = m_drive.CloseTrackSession(type, 0);
            if (doe != null)
                return doe;

            return null;
        }

        /// <summary>
        /// Sends FORMAT UNIT with the BD format type and the requested block count narrowed to
        /// uint. The format sub-type is 2 for random recording and 1 for sequential recording; any
        /// other BurnType leaves the sub-type at its default.
        /// </summary>
        private DiskOperationError Format(BDRDiskBurnOptions options)
        {
            IList<CapacityDescriptor> caps;
            m_drive.Device.ReadFormatCapacities(true, out caps);

            FormatParameterList fpl = new FormatParameterList();
            fpl.IMMED = 1;
            fpl.FOV = 1;
            fpl.DCRT = 0;
            fpl.FormatType = FormatParameterList.UnitFormatType.BDFormatMedia;
            fpl.Parameter = 0;
            fpl.NumberOfBlocks = (uint)options.NumberOfBlocks;
            switch (options.Type)
            {
                case BDRDiskBurnOptions.BurnType.RandomRecordingMode:
                    fpl.FormatSubType = 2;
                    break;
                case BDRDiskBurnOptions.BurnType.SequentialRecordingMode:
                    fpl.FormatSubType = 1;
                    break;
            }

            return m_drive.FormatUnit(fpl);
        }

        private DiskOperationError EnsureDiskIsReady()
        {
            return null;
        }
    }
}
