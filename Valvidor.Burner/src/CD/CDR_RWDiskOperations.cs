/*
 * Chooses and runs a CD-R/RW burn in either track-at-once or session-at-once mode and reports how
 * many bytes were written. CDR_RWDiskBurnOptions carries the speed, multisession, burn mode and
 * erase choices. BurnDisk reads the mode, resolves DontCare by whether the drive's SessionAtOnce
 * feature is current, and hands off to BurnDiskTrack or BurnDiskSession. Both paths read disk
 * information, set the write parameters mode page with mode sense then mode select, send an OPC
 * command, set the speed and stream data through a DataGenerator. Track-at-once closes each track
 * and then the session; session-at-once sends a cue sheet first and ends by waiting for the drive
 * and flushing its cache. CDRDiskOperations answers capacity and burn or erase support questions
 * from disk and track information.
 */
using System;


using Valvidor.Scsi;

using Valvidor.Logging;




namespace Valvidor.Burner.CD

{
    /// <summary>
    /// Options for a CD-R/RW burn; the burn mode, multisession flag and erase flag sit beside the
    /// speed kept by the base class, and each can be changed after construction through its
    /// property.
    /// </summary>
    public class CDR_RWDiskBurnOptions : DiskBurnOptions

    {

        bool m_multi_session;

        BurnType m_burn_type;

        bool m_erase_first;



        /// <summary>
        /// SessionAtOnce and TrackAtOnce force that write method in BurnDisk, while DontCare lets
        /// BurnDisk choose from the drive's session-at-once feature state.
        /// </summary>
        public enum BurnType

        {

            SessionAtOnce,

            TrackAtOnce,

            DontCare

        }



        public CDR_RWDiskBurnOptions(SpeedInfo speed, bool multi, BurnType type, bool erasefirst)

            : base(speed)

        {

            m_multi_session = multi;

            m_burn_type = type;

            m_erase_first = erasefirst;

        }



        public bool IsMultiSession

        {

            get

            {

                return m_multi_session;

            }

            set

            {

                m_multi_session = value;

            }

        }



        public BurnType Type

        {

            get

            {

                return m_burn_type;

            }

            set

            {

                m_burn_type = value;

            }

        }



        public bool EraseFirst

        {

            get

            {

                return m_erase_first;

            }

            set

            {

                m_erase_first = value;

            }

        }



        /// <summary>
        /// Builds a fresh options object from the current property values, so later setter calls on
        /// one object leave the other's flags and mode unchanged.
        /// </summary>
        public override DiskBurnOptions Copy()

        {

            return new CDR_RWDiskBurnOptions(Speed, IsMultiSession, Type, EraseFirst);

        }

    }



    /// <summary>
    /// Shared CD-R/RW burning logic; subclasses supply the capacity and support answers, while the
    /// burn itself runs here.
    /// </summary>
    public abstract class CDR_RWDiskOperations : DiskOperations

    {

        /// <summary>
        /// Tracks written by WriteTrack are padded up to this many sectors when the track image has
        /// less data to send.
        /// </summary>
        public static long MinimumTrackLengthInSectors = 300;

        public static long DefaultPregapLengthInSectors = 150;



        public CDR_RWDiskOperations(Drive d)

            : base(d)

        {

        }



        /// <summary>
        /// Shows the CD burn options dialog seeded with the given options, which must be
        /// CDR_RWDiskBurnOptions or the cast throws InvalidCastException; returns null when the
        /// dialog closes with anything other than OK, otherwise the dialog's Options.
        /// </summary>
        public override DiskBurnOptions GetBurnOptions(DiskBurnOptions options)

        {

            CDBurnOptionsForm dbf = new CDBurnOptionsForm(m_drive, (CDR_RWDiskBurnOptions) options);

            if (dbf.ShowDialog() != System.Windows.Forms.DialogResult.OK)

                return null;

            return dbf.Options;

        }



        /// <summary>
        /// bytes starts at 0 and is filled by whichever burn method runs; the result is that
        /// method's error object, or null. Example: with Type DontCare and the SessionAtOnce
        /// feature reported as Current, BurnDiskSession runs; with any other feature state the burn
        /// falls back to track-at-once.
        /// </summary>
        public override DiskOperationError BurnDisk(DiskBurnOptions opts, DiskBurnImage d, out ulong bytes)

        {

            bytes = 0;

            DiskOperationError doe;

            // The cast throws InvalidCastException if the caller passes another options type.
            CDR_RWDiskBurnOptions cro = (CDR_RWDiskBurnOptions) opts;

            if (cro.Type == CDR_RWDiskBurnOptions.BurnType.DontCare)

            {

                Drive.FeatureState fs = m_drive.GetFeatureState(Feature.FeatureType.SessionAtOnce);

                if (fs == Drive.FeatureState.Current) // all the cool drives support SAO

                    doe = BurnDiskSession(cro, d, out bytes);

                else

                    doe = BurnDiskTrack(cro, d, out bytes);

            }

            else

            {

                // An explicit SessionAtOnce goes straight to BurnDiskSession, which refuses drives
                // whose feature is not current instead of falling back; only DontCare gets the
                // automatic fallback.
                if (cro.Type == CDR_RWDiskBurnOptions.BurnType.SessionAtOnce)

                    doe = BurnDiskSession(cro, d, out bytes);

                else

                    doe = BurnDiskTrack(cro, d, out bytes);

            }

            return doe;

        }



        /// <summary>
        /// Track-at-once burn: checks that the disk can take a new session, picks the first track
        /// number, then writes each track of the image with its own mode select and track close
        /// before closing the session.
        /// </summary>
        private DiskOperationError BurnDiskTrack(CDR_RWDiskBurnOptions opts, DiskBurnImage d, out ulong bytes)

        {

            bytes = 0;

            MyDevice.GetLogger().LogMessage(new UserMessage(UserMessage.Category.Low, 0, "burning disk using track at once"));

            DiskOperationError doe;

            Device.CommandStatus cs;

            DiskInformation di;

            // Disk information decides where track numbering starts; a failed read returns the
            // command error before anything is written.
            cs = MyDevice.ReadDiskInformation(out di);

            if (cs != Device.CommandStatus.Success)

                return CreateErrorObject(cs);



            bool isBurnProofOn;

            doe = m_drive.GetBurnProofSetting(out isBurnProofOn);

            if (doe != null)

                return doe;



            // An empty disk starts at track 1. A disk whose last session is still empty continues
            // from that session's first track, so a last session beginning at track 4 gives
            // StartTrack 4. Any other state returns an error without writing.
            if (di.DiskStatus == DiskInformation.DiskStatusType.Empty)

            {

                d.StartTrack = 1;

            }

            else if (di.SessionState == DiskInformation.SessionStateType.Empty)

            {

                d.StartTrack = di.FirstTrackInLastSession;

            }

            else

            {

                return new BurnerError("Expected non-empty disk to have a last session state of EmptySession");

            }



            // Set on the image before the loop below takes tracks from it.
            d.TargetMedia = DiskBurnImage.DiskTargetType.CD_TAO;





            // yes this is odd, but some drives when they go into mode select mode, they will lock up until another

            // command is sent.  OPC information is only sent to give another command a chance

            // to break the deadlock that is about to occur.

            MyDevice.LogSenseState = false;

            // The returned status is overwritten by later calls without being examined, so an OPC
            // failure does not stop the burn; LogSenseState is turned off only for this call and
            // set back to true right after.
            cs = MyDevice.SendOpcInformation(false, null);

            MyDevice.LogSenseState = true;



            // The speed is set after the OPC command and before any track data is sent.
            doe = m_drive.SetSpeed(opts.Speed);

            if (doe != null)

                return doe;



            // Tracks go in image order, and the first one is flagged to WriteTrack by i == 0. A
            // failing track returns its error at once, before the session close below.
            for (int i = 0; i < d.TrackCount; i++)

            {

                TrackBurnImage t = d[i];

                ulong b;

                // The track's bytes are added after its error is checked, so the total leaves out a
                // failed track.
                doe = WriteTrack(t, isBurnProofOn, opts.IsMultiSession,  out b, i == 0);

                if (doe != null)

                    return doe;

                bytes += b;

            }

            // Track 0 is passed with the CloseSession type, and the close result becomes the
            // result of the whole burn.
            return m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseSession, 0);

        }



        /// <summary>
        /// Writes one track-at-once track: reads the current write parameters page, sets it for
        /// this track's type, mode selects it, finds the track's start address, streams the track
        /// data and then closes the track. count receives the track's full byte size, SectorSize
        /// times TotalLengthSectors, e.g. 2048 × 1000 = 2,048,000.
        /// </summary>
        private DiskOperationError WriteTrack(TrackBurnImage t, bool proof, bool multi_session, out ulong count, bool firstone)

        {

            count = 0;

            Device.CommandStatus cs;

            ModeTable mt;

            cs = MyDevice.ModeSense(Device.PageControl.Current, (byte) ModePage.ModePageType.WriteParameters, out mt);

            if (cs != Device.CommandStatus.Success)

                return CreateErrorObject(cs);

            DiskOperationError doe;

            // Only the first page of the returned table is edited and sent back; the ModeSense
            // call asked for the write parameters page, and the cast relies on that page coming
            // first.
            WriteParameterModePage wmp = (WriteParameterModePage) mt.Pages[0];

            wmp.ParametersSavable = false;

            wmp.BurnProof =  proof;

            wmp.WriteType = WriteParameterModePage.WriteTypeType.TrackAtOnce;



            // Audio tracks are written as raw audio with the track mode chosen by pre-emphasis;
            // any other track type is written as a Mode 1 data track.
            if (t.Type == TrackBurnImage.TrackType.Audio)

            {

                if (t.PreEmphasis)

                    wmp.TrackMode = WriteParameterModePage.TrackModeType.AudioWith2ChannelsPreEmphasis;

                else

                    wmp.TrackMode = WriteParameterModePage.TrackModeType.AudioWithout2ChannelsPreEmphasis;

                wmp.DataBlockType = WriteParameterModePage.DataBlockTypeType.Audio_RawData;

            }

            else

            {

                wmp.TrackMode = WriteParameterModePage.TrackModeType.DataTrack;

                wmp.DataBlockType = WriteParameterModePage.DataBlockTypeType.Mode_1;

            }

            // The multisession option leaves the disk open for another session; without it the
            // page asks for Final.
            if (multi_session)

                wmp.MultiSession = WriteParameterModePage.MultiSessionType.Multisession;

            else

                wmp.MultiSession = WriteParameterModePage.MultiSessionType.Final;



            wmp.SessionFormat = WriteParameterModePage.SessionFormatType.CDDataDisk;

            // The burn stops here on a failed mode select, before the track information read and
            // before any data is queued.
            cs = MyDevice.ModeSelect(false, mt);

            if (cs != Device.CommandStatus.Success)

                return CreateErrorObject(cs);

            TrackInformation ti;

            // Looks up the track by its number; if that read fails it retries with track number
            // 0xff and uses that track's start address instead, failing only when both reads fail.
            cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, (uint) t.TrackNumber, out ti);

            if (cs != Device.CommandStatus.Success)

            {

                cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 0xff, out ti);

                if (cs != Device.CommandStatus.Success)

                    return CreateErrorObject(cs);

            }

            DataGenerator dgen = new DataGenerator(MyDevice.GetLogger(), 64, MyDevice.MaximumTransferLength);

            // Short tracks are padded: a track with 120 sectors to send is queued as 300 sectors,
            // while one with 5000 stays at 5000.
            long length = t.DataToSend;

            if (length < MinimumTrackLengthInSectors)

               length = MinimumTrackLengthInSectors;



            // Data is queued at the start address the drive reported, not at an address computed
            // from the image.
            long offset = ti.TrackStartAddress;

            dgen.AddSource("track_data", t, offset, length);

            // count is filled on the next line whether or not SendData returned an error.
            doe = m_drive.SendData(dgen, t, true);

            count = (ulong) t.SectorSize * (ulong) t.TotalLengthSectors;

            if (doe != null)

                return doe;

            // Closes only this track, by its track number; BurnDiskTrack closes the session once
            // after all tracks.
            return m_drive.CloseTrackSession(Device.CloseTrackSessionType.CloseTrack, (ushort) t.TrackNumber);

        }



        /// <summary>
        /// Session-at-once burn: checks the drive and disk, works out where the new session starts,
        /// sets the write parameters page, builds and sends a cue sheet, streams the whole image,
        /// then waits for the drive and flushes its cache.
        /// </summary>
        private DiskOperationError BurnDiskSession(CDR_RWDiskBurnOptions opts, DiskBurnImage d, out ulong bytes)

        {

            bytes = 0;

            MyDevice.GetLogger().LogMessage(new UserMessage(UserMessage.Category.Low, 0, "burning disk using session at once"));

            // Checked here as well as in BurnDisk, because an explicit SessionAtOnce choice
            // reaches this method without the feature test.
            if (m_drive.GetFeatureState(Feature.FeatureType.SessionAtOnce) != Drive.FeatureState.Current)

                return new BurnerError("the drive '" + m_drive.DriveModel + "' does not support session at once burning");



            DiskOperationError doe;

            doe = m_drive.MakeDriveReady();

            if (doe != null)

                return doe;



            Device.CommandStatus cs;

            DiskInformation di;

            cs = MyDevice.ReadDiskInformation(out di);

            if (cs != Device.CommandStatus.Success)

                return CreateErrorObject(cs);



            // A Complete disk cannot take another session and is refused before any mode page is
            // changed.
            if (di.DiskStatus == DiskInformation.DiskStatusType.Complete)

                return new BurnerError("the media has been finalized without the option of new sessions");



            byte first_track;

            long last_session_start_address;

            

            // An Incomplete disk needs a valid next writable address from track 0xff; the image
            // then starts 150 sectors before that track's start address (a start of 20000 gives
            // StartSector 19850), and Int64.MaxValue is passed as the last session start. Any
            // other status, such as Empty, starts the image at -150 with track 1 and uses the
            // lead-in start address from the disk information.
            if (di.DiskStatus == DiskInformation.DiskStatusType.Incomplete)

            {

                TrackInformation tk;

                cs = MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 0xff, out tk);

                if (cs != Device.CommandStatus.Success)

                    return CreateErrorObject(cs);

                if (!tk.NWA_V)

                    return new BurnerError("cannot retreive next writable address from disk");

                d.StartSector = tk.TrackStartAddress - 150;

                first_track = (byte) di.FirstTrackInLastSession;

                last_session_start_address = Int64.MaxValue;

            }

            else

            {

                d.StartSector = -150;

                first_track = 1;

                last_session_start_address = di.LastSessionLeadInStartAddress.LogicalBlockAddress;

            }



            d.TargetMedia = DiskBurnImage.DiskTargetType.CD_SAO;



            bool proof;

            doe = m_drive.GetBurnProofSetting(out proof);

            if (doe != null)

                return doe;



            ModeTable mt;

            cs = MyDevice.ModeSense(Device.PageControl.Current, (byte) ModePage.ModePageType.WriteParameters, out mt);

            if (cs != Device.CommandStatus.Success)

                return CreateErrorObject(cs);

            // Same page setup as in WriteTrack, except that the write type is SessionAtOnce and
            // the track mode and block type are fixed to a Mode 1 data track for the whole
            // session.
            WriteParameterModePage wmp = (WriteParameterModePage) mt.Pages[0];

            wmp.ParametersSavable = false;

            wmp.BurnProof = proof;

            if (opts.IsMultiSession)

                wmp.MultiSession = WriteParameterModePage.MultiSessionType.Multisession;

            else

                wmp.MultiSession = WriteParameterModePage.MultiSessionType.Final;



            wmp.WriteType = WriteParameterModePage.WriteTypeType.SessionAtOnce;

            wmp.DataBlockType = WriteParameterModePage.DataBlockTypeType.Mode_1;

            wmp.TrackMode = WriteParameterModePage.TrackModeType.DataTrack;

            wmp.SessionFormat = WriteParameterModePage.SessionFormatType.CDDataDisk;

            cs = MyDevice.ModeSelect(false, mt);

            if (cs != Device.CommandStatus.Success)

                return CreateErrorObject(cs);



            // yes this is odd, but some drives when they go into mode select mode, they will lock up until another

            // command is sent.  OPC information is only sent to give another command a chance

            // to break the deadlock that is about to occur.

            MyDevice.LogSenseState = false;

            // As in BurnDiskTrack, the status is not examined; here the OPC command comes after
            // the mode select, where the track-at-once path sends it before.
            cs = MyDevice.SendOpcInformation(false, null);

            MyDevice.LogSenseState = true;





            doe = m_drive.SetSpeed(opts.Speed);

            if (doe != null)

                return doe;



            // CreateCueSheet receives this generator by ref along with the first track number and
            // last session start, and the same generator then goes to SendData, so the cue sheet
            // must be built before data is sent.
            DataGenerator dgen = new DataGenerator(MyLogger, 64, MyDevice.MaximumTransferLength);

            byte[] cue_sheet = d.CreateCueSheet(first_track, ref dgen, last_session_start_address);



            // The cue sheet is sent before any data; a failure here returns before writing starts.
            cs = MyDevice.SendCueSheet(cue_sheet);

            if (cs != Device.CommandStatus.Success)

                return CreateErrorObject(cs);



            // The whole image goes out in one SendData call rather than track by track.
            doe = m_drive.SendData(dgen, d, true);



            if (doe != null)

            {

                // close the session since the send data failed

                m_drive.Device.CloseTrackSession(false, Device.CloseTrackSessionType.CloseSession, 0);

                return doe;

            }



            // Audio sectors carry 2352 bytes and data sectors carry 2048, so 1000 sectors count as
            // 2,352,000 or 2,048,000 bytes.
            if (d.IsDiskPureAudio)

                bytes = (ulong) (d.LengthSectors * 2352);

            else

                bytes = (ulong) (d.LengthSectors * 2048);



            // make sure the device is really done with everything

            // Seems some drives such as Plextor

            // respond to the synchronizecache call before their buffers are finished

            // With the Plextor drives, a call to testunitready while writing results

            // in an illegal request, indicating that the device is not in a writing state

            // but instead in a keyholestate.

            // this code waits while testunitready reports the device as busy in

            // this state.

            MyDevice.LogSenseState = false;

            // The wait's status is not examined; the burn goes on to the cache flush either way.
            cs = m_drive.WaitForDeviceReady(false);

            MyDevice.LogSenseState = true;





            // Drives whose model contains this name skip the cache flush; the test unit ready wait
            // above has already waited for them.
            if (!m_drive.DriveModel.Contains("PLEXTOR"))

            {

                doe = m_drive.SynchronizeCache(true);

                if (doe != null)

                    return doe;

            }

            // doe is null here after success, either unchanged since SendData or from a successful
            // SynchronizeCache.
            return doe;

        }

    }



    /// <summary>
    /// CD-R media: burnable only when empty or incomplete, never erasable, and sized from the
    /// disk's last possible lead-out start address.
    /// </summary>
    public class CDRDiskOperations : CDR_RWDiskOperations

    {

        public CDRDiskOperations(Drive d)

            : base(d)

        {

        }



        public override long CapacityInSectors

        {

            get

            {

                DiskInformation di;

                // A failed disk information read reports a fixed 333000 sectors instead of
                // throwing.
                if (MyDevice.ReadDiskInformation(out di) != Device.CommandStatus.Success)

                    return 333000;

                return di.LastPossibleLeadoutStartAddress.SectorCount;

            }

        }



        /// <summary>
        /// Same value as CapacityInSectors, so each read of this property reads the disk
        /// information again.
        /// </summary>
        public override long WritableCapacityInSectors

        {

            get

            {

                return CapacityInSectors;

            }

        }



        /// <summary>
        /// Complete or Other disks report 0, and an empty disk reports the whole writable capacity.
        /// An incomplete disk reports capacity minus the next writable address, e.g. 333000 −
        /// 120000 = 213000. Any failed read also gives 0.
        /// </summary>
        public override long RemainingCapacityInWritableSectors

        {

            get

            {

                DiskInformation di;

                long ret = 0;

                if (MyDevice.ReadDiskInformation(out di) == Device.CommandStatus.Success)

                {

                    if ((di.DiskStatus == DiskInformation.DiskStatusType.Complete) || (di.DiskStatus == DiskInformation.DiskStatusType.Other))

                        ret = 0;

                    else if (di.DiskStatus == DiskInformation.DiskStatusType.Empty)

                        ret = WritableCapacityInSectors;

                    else

                    {

                        TrackInformation ti;

                        if (MyDevice.ReadTrackInformation(Device.ReadTrackType.LogicalTrackNumber, 0xff, out ti) != Device.CommandStatus.Success)

                            return 0;

                        ret = WritableCapacityInSectors - ti.NextWritableAddress;

                    }

                }

                return ret;

            }

        }



        /// <summary>
        /// True only for an Empty or Incomplete disk; a failed read or any other status gives
        /// false.
        /// </summary>
        public override bool IsBurnSupported

        {

            get

            {

                DiskInformation di;

                if (MyDevice.ReadDiskInformation(out di) == Device.CommandStatus.Success)

                {

                    if (di.DiskStatus == DiskInformation.DiskStatusType.Empty || di.DiskStatus == DiskInformation.DiskStatusType.Incomplete)

                        return true;

                }

                return false;

            }

        }



        public override bool IsEraseSupported

        {

            get

            {

                return false;

            }

        }



        public override DiskOperationError Erase(Drive.EraseType et)

        {

            return NotSupported("erase");

        }



        /// <summary>
        /// The defaults are the drive's default CD speed, a single session, DontCare so that
        /// BurnDisk picks the mode, and no erase.
        /// </summary>
        public override DiskBurnOptions GetDefaultBurnOptions()

        {

            SpeedInfo si = GetDefaultSpeed(SpeedInfo.SpeedMediaType.CD);

            return new CDR_RWDiskBurnOptions(si, false, CDR_RWDiskBurnOptions.BurnType.DontCare, false);

        }

    }

}
