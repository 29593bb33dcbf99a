/*
 * Implements DVD-RW disk operations for a Drive: capacity queries, erase, option defaults, and
 * single-track data burns in either restricted-overwrite or sequential mode. BurnDisk optionally
 * quick-erases first and then dispatches on BurnType. Each burn path edits the drive's current
 * write parameters mode page, sets the speed and streams the image through a DataGenerator. It
 * then flushes the cache and closes the session, and a failed write also closes the session. The
 * restricted-overwrite path quick-formats the image size rounded up to whole 16-sector packets.
 * The sequential path appends at the next writable address read from the disk.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Valvidor.Logging;
using Valvidor.Scsi;

namespace Valvidor.Burner.DVDminus
{
    class DVDMinusRWDiskOperations : DiskOperations
    {
        public DVDMinusRWDiskOperations(Drive d) : base(d) { }

        /// <summary>
        /// Uses the first descriptor when it reports unformatted media. Otherwise it scans the
        /// remaining descriptors for a Reserved-type entry with format type 0 and returns that
        /// entry's block count. When nothing matches, it falls back to the fixed count.
        /// </summary>
        public override long CapacityInSectors
        {
          get
          {
            IList<CapacityDescriptor> caps;
            if (MyDevice.ReadFormatCapacities(true, out caps) != Device.CommandStatus.Success)
            {
                return 2295104L; // assume blank media
            }
            if (caps[0].DescType == CapacityDescriptor.DescriptorType.Unformatted)
                return caps[0].NumberOfBlocks;

            for (int i = 1; i < caps.Count; i++)
            {
                if (caps[i].DescType == CapacityDescriptor.DescriptorType.Reserved)
                {
                    if (caps[i].FormatType == 0)
                        return caps[i].NumberOfBlocks;
                }
            }
            return 2295104L; // assume blank media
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
        /// Empty and complete disks both report the full writable capacity. For an incomplete disk
        /// it returns the size of the track read as logical track 255, or 0 if that read fails. Any
        /// other status also gives 0.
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
                    if (di.DiskStatus == DiskInformation.DiskStatusType.Empty ||
                        di.DiskStatus == DiskInformation.DiskStatusType.Complete)
                    {
                        remaining = this.WritableCapacityInSectors;
                    }
                    else if (di.DiskStatus == DiskInformation.DiskStatusType.Incomplete)
                    {
                        Device.CommandStatus cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 255, out ti);
                        if (cs != Device.CommandStatus.Success)
                            return 0;

                        return ti.TrackSize;
                    }
                }
                return remaining;
            }
        }

        public override bool IsBurnSupported { get { return true; } }
        public override bool IsEraseSupported { get { return true; } }

        /// <summary>
        /// Defaults to restricted overwrite, and sets the erase-first flag whenever the disk reads
        /// as anything but Empty. If the disk information cannot be read, the flag stays false.
        /// </summary>
        public override DiskBurnOptions GetDefaultBurnOptions()
        {
            SpeedInfo sp = this.GetDefaultSpeed(SpeedInfo.SpeedMediaType.DVD);
            bool erasefirst = false;

            DiskInformation di;
            if (m_drive.Device.ReadDiskInformation(out di) == Device.CommandStatus.Success)
            {
                if (di.DiskStatus != DiskInformation.DiskStatusType.Empty)
                    erasefirst = true;
            }

            return new DVDMinusRWDiskBurnOptions(sp,
                    DVDMinusRWDiskBurnOptions.BurnType.RestrictedOverwrite,
                    false, erasefirst);
        }

        /// <summary>
        /// Returns null when the dialog is not accepted, so callers have to handle null rather than
        /// expect the passed options back.
        /// </summary>
        public override DiskBurnOptions GetBurnOptions(DiskBurnOptions options)
        {
            DVDMinusRWBurnOptionsForm dlg = new DVDMinusRWBurnOptionsForm(m_drive, (DVDMinusRWDiskBurnOptions)options);
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return dlg.Options;
        }

        /// <summary>
        /// Makes the drive ready and refuses media that are not erasable. It then blanks the entire
        /// disk for Full, or only minimally otherwise, retrying on one sense code with a session
        /// close in between. Afterwards it waits for readiness, allows medium removal and re-reads
        /// the disk information, and any failing step returns its error.
        /// </summary>
        public override DiskOperationError Erase(Drive.EraseType et)
        {
            if (MyLogger != null)
            {
                MyLogger.LogMessage(new UserMessage(
                        UserMessage.Category.Debug,
                        UserMessage.MessageCode.None,
                            "calling Valvidor.Burner.Drive.Erase(" + et.ToString() + ")"));
            }
            DiskOperationError doe = m_drive.MakeDriveReady();
            if (doe != null)
                return doe;

            DiskInformation di;
            Device.CommandStatus cs;
            cs = MyDevice.ReadDiskInformation(out di);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }
            if (!di.Erasable)
                return new BurnerError("the media in the drive is not erasable");

            // Set device reporting of OPC as disabled in order to avoid issues
            // with the verbose error messages reported by the device.
            MyDevice.LogSenseState = false;
            // The status of this call is replaced by the blank result below, so an OPC failure
            // does not stop the erase.
            cs = MyDevice.SendOpcInformation(false, null);
            MyDevice.LogSenseState = true;

            int retry = 0;
            while (true)
            {
                if (et == Drive.EraseType.Full)
                    cs = MyDevice.Blank(true, Device.BlankType.Entire, 0);
                else
                    cs = MyDevice.Blank(true, Device.BlankType.MinimalOnlyFirstSessionTrackUnclosed, 0);

                if (cs == Device.CommandStatus.Success)
                    break;

                // Only CHECK CONDITION with ASC 04h and ASCQ 08h leads to the
                // close-session-and-retry path; any other failure leaves the loop at once.
                if (cs == Device.CommandStatus.CheckCondition 
                    && MyDevice.GetSenseAsc() == 0x04 && MyDevice.GetSenseAscq() == 0x08)
                {
                   // The post-increment compares the old count. Matching failures 1 to 8 each
                   // close the session and retry, and the 9th leaves the loop with cs still
                   // failing, for 9 blank attempts in all.
                   if (retry++ >= 8)
                   {
                       break;  // fail here
                   }
                    // send a close session command and then retry the blank
                    m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
                }
                else
                    break;  // unexpected fault
            }

            // cs holds the last blank status here, so every exit from the loop other than success
            // reports that status.
            if (cs != Device.CommandStatus.Success)
                return CreateErrorObject(cs); // fail, didnt erase

            cs = m_drive.WaitForDeviceReady(true);
            if (cs != Device.CommandStatus.Success)
                return CreateErrorObject(cs); // fail, didnt erase

            cs = MyDevice.PreventAllowMediumRemoval(Device.PreventAllow.AllowRemoval);
            if (cs != Device.CommandStatus.Success)
                return CreateErrorObject(cs);

            // A failed re-read of the disk information still fails the erase, even though the
            // blank itself succeeded.
            cs = MyDevice.ReadDiskInformation(out di);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            return null;
        }

        /// <summary>
        /// Rejects audio and multi-track images, then runs a quick erase through m_drive.Erase when
        /// EraseFirst is set. It then hands off to the burn path for the chosen BurnType. bytes and
        /// the error come straight from that path.
        /// </summary>
        public override DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            bytes = 0;
            DiskOperationError er;
            DVDMinusRWDiskBurnOptions rwopts  = (DVDMinusRWDiskBurnOptions)opts;

            if (d.ContainsAudio)
                return new BurnerError("cannot write audio tracks to a DVD-R/DVD-RW media, DVD-R/DVD-RW only supports data tracks");
            if (d.TrackCount > 1)
                return new BurnerError("cannot write multi-track content to a DVD-R/DVD-RW media");

            if (rwopts.EraseFirst)
            {
                er = m_drive.Erase(Drive.EraseType.Quick);
                if (er != null)
                    return er;
            }

            if (rwopts.Type == DVDMinusRWDiskBurnOptions.BurnType.RestrictedOverwrite)
                er = BurnDiskRestrictedOverwrite(rwopts, d, out bytes);
            else
                er = BurnDiskSequential(rwopts, d, out bytes);

            return er;
        }

        /// <summary>
        /// Appends one packet-incremental track at the next writable address and applies the
        /// drive's BurnProof setting. It writes, flushes, then closes the track and the session.
        /// The mode page's MultiSession field decides whether the disc can take later sessions.
        /// </summary>
        private DiskOperationError BurnDiskSequential(DVDMinusRWDiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            bytes = 0;

            Device.CommandStatus cs;
            DiskOperationError er;

            // First Set up write parameters before burning
            // Specify track mode, multi-session, closed session format, packet writing type
            // Note this is similar to the same code for BD-R, which uses more or less the same set of WPMP fields

            ModeTable mt;

            int sector, track;
            er = NextWritableAddress(out sector, out track);
            if (er != null)
                return er;

            bool burnProof;
            er = m_drive.GetBurnProofSetting(out burnProof);
            if (er != null)
                return er;

            // issue a get mode page 5 and then make sure we use the information to set the reserved
            // fields to zeros
            cs = MyDevice.ModeSense(Device.PageControl.Current, (byte)ModePage.ModePageType.WriteParameters, out mt);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }
            // Only the first page of the returned table is cast and edited. The table is edited in
            // place and sent back whole by ModeSelect, so fields not set here keep the drive's
            // current values.
            WriteParameterModePage wpmp = (WriteParameterModePage)mt.Pages[0];
            wpmp.ParametersSavable = false;
            wpmp.BurnProof = burnProof;  // this burns ignores this bit
            wpmp.TrackMode = WriteParameterModePage.TrackModeType.IncrementalSourceImage; // ignored per SCSI-MMC
            wpmp.SessionFormat = WriteParameterModePage.SessionFormatType.CDDataDisk;  // ignored per SCSI-MMC for DVD

            // The first Write Parameters Mode Page send must set the Multi-Session field correctly,
            // subsequent settings of a new mode page can set this to 0
            if (opts.IsMultiSession)
                wpmp.MultiSession = WriteParameterModePage.MultiSessionType.Multisession;
            else
                wpmp.MultiSession = WriteParameterModePage.MultiSessionType.Final;

            wpmp.WriteType = WriteParameterModePage.WriteTypeType.PacketIncremental;

            cs = MyDevice.ModeSelect(false, mt);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            // Set device reporting of OPC as disabled in order to avoid issues
            // with the verbose error messages reported by the device.
            MyDevice.LogSenseState = false;
            cs = MyDevice.SendOpcInformation(false, null);
            MyDevice.LogSenseState = true;

            er = m_drive.SetSpeed(opts.Speed);
            if (er != null)
                return er;

            // StartSector and the data source both start at the address from NextWritableAddress,
            // which is 0 on an empty disk.
            d.StartSector = sector;
            d.TargetMedia = DiskBurnImage.DiskTargetType.DVD_BD_HVDVD;

            DataGenerator dg = new DataGenerator(MyDevice.GetLogger(),
                                                    64,
                                                    MyDevice.MaximumTransferLength,
                                                    16,
                                                0, 2048);
            dg.AddSource("data", d[0], sector, d[0].DataToSend);

            er = m_drive.SendData(dg, d, true);
            if (er != null)
            {
                // On a write failure the session is still closed without checking that result, and
                // the write error is what the caller gets.
                m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
                return er;
            }
            // The byte count is based on the image length, not on what was actually sent.
            bytes = (ulong)(d.LengthSectors * 2048);

            er = m_drive.SynchronizeCache(true);
            if (er != null)
                return er;

            // The wait's status is not checked before the close-track command is sent.
            m_drive.WaitForDeviceReady(false);
            // The track number from NextWritableAddress is narrowed to ushort; on an empty disk it
            // is 1.
            er = m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseTrack, (ushort)track);
            if (er != null)
                return er;

            // Close the session as well
            er = m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
            if (er != null)
                return er;

            return null;
        }

        /// <summary>
        /// Writes one session to an empty DVD-RW in restricted overwrite. After the mode page and
        /// speed are set, it quick-formats the image size rounded up to whole packets, then writes
        /// and flushes. A write or flush failure closes the session before its error is returned.
        /// </summary>
        private DiskOperationError BurnDiskRestrictedOverwrite(DVDMinusRWDiskBurnOptions opts, DiskBurnImage d, out ulong bytes)
        {
            bytes = 0;
            DiskOperationError er;

            Device.CommandStatus cs;
            ModeTable mt;

            // First Set up write parameters before burning
            // Specify track mode, multi-session, closed session format, packet writing type

            DiskInformation di;
            cs = MyDevice.ReadDiskInformation(out di);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }
            if (di.DiskStatus != DiskInformation.DiskStatusType.Empty)
                return new BurnerError("Can only burn an empty (erased) DVD-RW disk.");

            int packets; 
            bool burnProof;  
            er = m_drive.GetBurnProofSetting(out burnProof);
            if (er != null)
                return er;

            // issue a get mode page 5 and then make sure we use the information to set the reserved
            // fields to zeros
            cs = MyDevice.ModeSense(Device.PageControl.Current, (byte)ModePage.ModePageType.WriteParameters, out mt);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }
            WriteParameterModePage wpmp = (WriteParameterModePage)mt.Pages[0];
            wpmp.ParametersSavable = false;
            wpmp.BurnProof = burnProof;
            wpmp.TrackMode = WriteParameterModePage.TrackModeType.IncrementalSourceImage; // ignored per SCSI-MMC
            wpmp.SessionFormat = WriteParameterModePage.SessionFormatType.CDDataDisk;  // ignored per SCSI-MMC for DVD
            // Mode 1 data blocks with restricted-overwrite packet writing and a fixed packet size
            // of 16 sectors, the same 16 used when rounding the length below.
            wpmp.DataBlockType = WriteParameterModePage.DataBlockTypeType.Mode_1;     

            wpmp.WriteType = WriteParameterModePage.WriteTypeType.RestrictedOverwritePacketWrite; 
            wpmp.PacketSize = 16;

            // The first Write Parameters Mode Page send must set the Multi-Session field correctly,
            // subsequent settings of a new mode page can set this to 0
            if (opts.IsMultiSession)
                wpmp.MultiSession = WriteParameterModePage.MultiSessionType.Multisession;
            else
                wpmp.MultiSession = WriteParameterModePage.MultiSessionType.Final;

            cs = MyDevice.ModeSelect(false, mt);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }


            // Set device reporting of OPC as disabled in order to avoid issues
            // with the verbose error messages reported by the device.
            MyDevice.LogSenseState = false;
            cs = MyDevice.SendOpcInformation(false, null);
            MyDevice.LogSenseState = true;

            er = m_drive.SetSpeed(opts.Speed);
            if (er != null)
                return er;

            // Rounds the image length up to a multiple of 16 sectors. For example, 1000 sectors
            // become 1008 (63 packets), while an exact 1024 stays 1024. The result sizes both the
            // format and the reported byte count.
            packets = (int)d.LengthSectors;
            if ((packets % 16) != 0)
                packets = ((packets / 16) + 1) * 16;

            if (di.DiskStatus == DiskInformation.DiskStatusType.Empty)
            {
                DateTime quickformat = System.DateTime.Now;
                // The time around the format is measured only for the log message that follows.
                er = QuickFormat((uint)packets);
                if (er != null)
                    return er;
                TimeSpan timequickformat = System.DateTime.Now - quickformat;
                MyLogger.LogMessage(new UserMessage(UserMessage.Category.Information,
                    UserMessage.MessageCode.None, "quick formatted " + packets + " sectors in "
                    + timequickformat.TotalSeconds + " seconds"));

                // After a quick format, writing starts at sector 0.
                d.StartSector = 0;
                d.TargetMedia = DiskBurnImage.DiskTargetType.DVD_BD_HVDVD;
            }
            else
            {
                IList<CapacityDescriptor> caps;
                MyDevice.ReadFormatCapacities(true, out caps);

                // quick add session not supported for sequential mode disk (rw), must be in RO
                DateTime quickadd = System.DateTime.Now;
                er = QuickAddSession((uint)packets);
                if (er != null)
                    return er;
                TimeSpan timequickadd = System.DateTime.Now - quickadd;
                MyLogger.LogMessage(new UserMessage(UserMessage.Category.Information,
                    UserMessage.MessageCode.None, "quick formatted " + packets + " sectors in "
                    + timequickadd.TotalSeconds + " seconds"));

                TrackInformation ti;
                cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber,
                                                   di.LastTrackInLastSession, out ti);
                if (cs != Device.CommandStatus.Success)
                {
                    return CreateErrorObject(cs);
                }

                // Appending starts at the next writable address of the last track in the last
                // session.
                d.StartSector = ti.NextWritableAddress;
                d.TargetMedia = DiskBurnImage.DiskTargetType.DVD_BD_HVDVD;
            }

            // Uses BufferSize, which is MaximumTransferLength rounded down to whole 16-block
            // packets. The sequential path passes the raw MaximumTransferLength instead.
            DataGenerator dg = new DataGenerator(MyDevice.GetLogger(),
                                    64,
                                    this.BufferSize,
                                    16,
                                    0, 2048);
            dg.AddSource("data", d[0], d.StartSector, d[0].DataToSend);

            er = m_drive.SendData(dg, d, true);
            if (er != null)
            {
                MyLogger.LogMessage(new UserMessage(UserMessage.Category.Information,
                    UserMessage.MessageCode.None, "error occurred during burn, closing session"));
                m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
                return er;
            }
            // Counts the padded packet total rather than the image length, so 1000 image sectors
            // report 1008 * 2048 = 2,064,384 bytes.
            bytes = (ulong)packets * 2048;

            er = m_drive.SynchronizeCache(true);
            if (er != null)
            {
                m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
                return er;
            }
        
            m_drive.ReadBufferLevels();

            // The final close-session result becomes the method's result, so null means the
            // session was written, flushed and closed.
            return m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);
        }

        /// <summary>
        /// Returns LBA 0 and track 1 for an empty disk. Other disks are refused when finalized or
        /// when their session state is not incomplete. Otherwise the address and track number come
        /// from the first track in the last session.
        /// </summary>
        private DiskOperationError NextWritableAddress(out int lba, out int trackno)
        {
            lba = 0;
            trackno = 1;

            Device.CommandStatus cs;
            DiskInformation di;
            cs = MyDevice.ReadDiskInformation(out di);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            TrackInformation ti;

            if (di.DiskStatus != DiskInformation.DiskStatusType.Empty)
            {
                if (di.DiskStatus == DiskInformation.DiskStatusType.Complete)
                {
                    return new BurnerError("trying to append a session to a finalized disk");
                }
                if (di.SessionState != DiskInformation.SessionStateType.Incomplete)
                {
                    return new BurnerError("trying to append a session to a session that is not incomplete");
                }

                // get track information for first track, last track in last session, last track on disk
                // assume only one track in the last session
                cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber,
                                                   255, out ti);
                cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber,
                                                   di.LastTrackInLastSession, out ti);
                cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber,
                                                   di.FirstTrackInLastSession, out ti);
                // cs and ti both come from the first-track-in-last-session read, the last of the
                // three calls.
                if (cs != Device.CommandStatus.Success)
                {
                    return CreateErrorObject(cs);
                }

                // set address to burn this session to
                lba = ti.NextWritableAddress;
                trackno = ti.TrackNumber;
            }

            return null;
        }

        /// <summary>
        /// Rounds MaximumTransferLength down to whole 2048-byte blocks, then to a multiple of 16
        /// blocks. For example, 65536 bytes gives 32 blocks unchanged, and 100000 bytes gives 48
        /// blocks, 98304 bytes. Anything below 32768 bytes gives 0.
        /// </summary>
        private int BufferSize
        {
            get
            {
                int mtl = MyDevice.MaximumTransferLength / 2048; // in blocks
                mtl -= (mtl % 16);
                return mtl * 2048;
            }
        }

        /// <summary>
        /// Sends FORMAT UNIT as quick grow full over size sectors with IMMED set, so the command
        /// returns before the format ends. WaitForDeviceReady then holds until the drive is ready,
        /// and its status is not checked.
        /// </summary>
        private DiskOperationError QuickFormat(uint size)
        {
            Device.CommandStatus cs;
            if (MyDevice.GetLogger() != null)
            {
                MyLogger.LogMessage(new UserMessage(UserMessage.Category.Debug,
                                                    UserMessage.MessageCode.None, "doing DVD-RW quick format, " + size.ToString() + " sectors"));
            }

            // Sets the progress text that the drive reports while the format runs.
            m_drive.CurrentOperation = new ProgressText("Performing Quick Format", "Formatting");

            FormatParameterList fpl = new FormatParameterList();
            fpl.IMMED = 1;
            fpl.FOV = 1;
            fpl.DCRT = 1;
            fpl.FormatType = FormatParameterList.UnitFormatType.QuickGrowFull;
            fpl.NumberOfBlocks = size;
            fpl.Parameter = 16; // ECC Block Length over rides fpl.NumberOfBlocks

            cs = MyDevice.FormatUnit(fpl);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            m_drive.WaitForDeviceReady(true);
            return null;
        }

        /// <summary>
        /// Follows the same steps as QuickFormat, but uses the quick add session format type and
        /// clears IMMED, FOV and DCRT. FORMAT UNIT itself waits for completion before the ready
        /// wait.
        /// </summary>
        private DiskOperationError QuickAddSession(uint size)
        {
            Device.CommandStatus cs;
            if (MyDevice.GetLogger() != null)
            {
                MyLogger.LogMessage(new UserMessage(UserMessage.Category.Debug,
                                                    UserMessage.MessageCode.None, "doing DVD-RW quick add session, " + size.ToString() + " sectors"));
            }

            m_drive.CurrentOperation = new ProgressText("Performing Quick Add Session", "Formatting");

            FormatParameterList fpl = new FormatParameterList();
            fpl.IMMED = 0; // wait until the quick format is complete
            fpl.FOV = 0;
            fpl.DCRT = 0;
            fpl.FormatType = FormatParameterList.UnitFormatType.QuickAddSession;
            fpl.NumberOfBlocks = size;
            fpl.Parameter = 16;

            cs = MyDevice.FormatUnit(fpl);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            m_drive.WaitForDeviceReady(true);
            return null;
        }

        /// <summary>
        /// Grows the formatted area without blanking, with IMMED set, then waits for readiness
        /// passing false where QuickFormat passes true. It sets no progress text and logs nothing.
        /// </summary>
        private DiskOperationError QuickGrow(uint size)
        {
            Device.CommandStatus cs;

            FormatParameterList fpl = new FormatParameterList();
            fpl.IMMED = 1;
            fpl.FOV = 1;
            fpl.DCRT = 1;
            fpl.FormatType = FormatParameterList.UnitFormatType.QuickGrowNoBlanking;
            fpl.NumberOfBlocks = size;
            fpl.Parameter = 16; // ECC Block Length over rides fpl.NumberOfBlocks

            cs = MyDevice.FormatUnit(fpl);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs);
            }

            m_drive.WaitForDeviceReady(false);
            return null;
        }
    }
}
