using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using Valvidor.Logging;
using Valvidor.Scsi;
using Valvidor.Burner.BluRay;
using Valvidor.Burner.CD;
using Valvidor.Burner.DVDminus;
using Valvidor.Burner.DVDplus;
using Valvidor.Burner.DVDRam;

namespace Valvidor.Burner
{
    /// <summary>
    /// A recorder and the media in it. Initialize reads the drive's current profile and picks the
    /// DiskOperations of that media, which the burn, erase and capacity members forward to; the
    /// other members are the drive commands the operations share. With media that has no
    /// operations class (a DVD-ROM, an empty tray) nothing can be burned or erased, and the
    /// members say so instead of throwing. Progress is raised on the thread that runs the
    /// operation.
    /// </summary>
    public class Drive : IDisposable
    {
        /// <summary>
        /// The MMC profiles (GET CONFIGURATION header bytes 6-7) the burner knows.
        /// </summary>
        public enum SupportedProfiles
        {
            NoMedia = 0x0000,
            CDRom = 0x0008,
            CDRecordable = 0x0009,
            CDReWritable = 0x000a,
            DVDRom = 0x0010,
            DVDRam = 0x0012,
            /// <summary>DVD-RW in restricted overwrite, a fully formatted disk.</summary>
            DVDReWritable = 0x0013,
            DvdMinus_RW_sequential = 0x0014,
            DVDDualLayerReWritable = 0x0017,
            DVDPlusReWritable = 0x001a,
            DVDPlusRecordable = 0x001b,
            BD_R_SEQUENTIAL_RECORDING = 0x0041,
            BD_R_RANDOM_RECORDING = 0x0042,
            BDRE = 0x0043
        }

        public enum EraseType
        {
            Quick,
            Full
        }

        /// <summary>
        /// Whether the drive has a feature, and whether it works with the media in it.
        /// </summary>
        public enum FeatureState
        {
            Current,
            Supported,
            NotSupported
        }

        private const int PollInterval = 250;
        private static readonly string[] s_status_names = { "blank", "incomplete", "complete", "other", "unformatted" };

        private Device m_device;
        private DiskOperations m_ops;
        private SupportedProfiles m_profile;
        private string m_model = string.Empty;
        private int m_buffer_length;
        private int m_buffer_available;
        private SpeedInfo m_burn_speed;
        private ProgressText m_operation;

        /// <summary>
        /// Raised with the percent done (0 to 100) and, as UserState, the ProgressText of the
        /// operation running.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// A drive on an open device; Dispose disposes the device too.
        /// </summary>
        public Drive(Device dev)
        {
            m_device = dev;
        }

        public void Dispose()
        {
            m_device.Dispose();
        }

        public Device Device
        {
            get { return m_device; }
        }

        /// <summary>
        /// Reads the drive's model and current profile and picks the operations of the media;
        /// null when the drive answered.
        /// </summary>
        public DiskOperationError Initialize()
        {
            ushort profile;
            IList<Feature> features;
            Device.CommandStatus cs = m_device.GetConfiguration(Device.GetConfigurationType.OneFeature, 0, out profile, out features);
            if (cs != Device.CommandStatus.Success)
            {
                return CreateErrorObject(cs, m_device);
            }
            InquiryData inquiry;
            if (m_device.Inquiry(out inquiry) == Device.CommandStatus.Success)
            {
                m_model = (inquiry.VendorIdentification + " " + inquiry.ProductIdentification).Trim();
            }
            m_profile = (SupportedProfiles)profile;
            m_ops = CreateOperations();
            return null;
        }

        private DiskOperations CreateOperations()
        {
            switch (m_profile)
            {
                case SupportedProfiles.CDRom:
                case SupportedProfiles.CDRecordable:
                    return new CDRDiskOperations(this);
                case SupportedProfiles.CDReWritable:
                    return new CDRWDiskOperations(this);
                case SupportedProfiles.DVDRam:
                    return new DVDRamDiskOperations(this);
                case SupportedProfiles.DVDReWritable:
                case SupportedProfiles.DvdMinus_RW_sequential:
                case SupportedProfiles.DVDDualLayerReWritable:
                    return new DVDMinusRWDiskOperations(this);
                case SupportedProfiles.DVDPlusReWritable:
                    return new DVDPlusRWDiskOperations(this);
                case SupportedProfiles.DVDPlusRecordable:
                    return new DVDPlusRDiskOperations(this);
                case SupportedProfiles.BD_R_SEQUENTIAL_RECORDING:
                case SupportedProfiles.BD_R_RANDOM_RECORDING:
                    return new BDRDiskOperations(this);
                case SupportedProfiles.BDRE:
                    return new BDREDiskOperations(this);
            }
            return null;
        }

        private DiskOperationError NoOperations()
        {
            return new BurnerError((m_profile == SupportedProfiles.NoMedia) ? "there is no disk in the drive" : "the media in the drive (" + MediaName + ") cannot be written");
        }

        /// <summary>
        /// The name of the media in the drive, e.g. "DVD+RW".
        /// </summary>
        private string MediaName
        {
            get
            {
                switch (m_profile)
                {
                    case SupportedProfiles.CDRom: return "CD-ROM";
                    case SupportedProfiles.CDRecordable: return "CD-R";
                    case SupportedProfiles.CDReWritable: return "CD-RW";
                    case SupportedProfiles.DVDRom: return "DVD-ROM";
                    case SupportedProfiles.DVDRam: return "DVD-RAM";
                    case SupportedProfiles.DVDReWritable: return "DVD-RW restricted overwrite";
                    case SupportedProfiles.DvdMinus_RW_sequential: return "DVD-RW";
                    case SupportedProfiles.DVDDualLayerReWritable: return "DVD-RW DL";
                    case SupportedProfiles.DVDPlusReWritable: return "DVD+RW";
                    case SupportedProfiles.DVDPlusRecordable: return "DVD+R";
                    case SupportedProfiles.BD_R_SEQUENTIAL_RECORDING: return "BD-R";
                    case SupportedProfiles.BD_R_RANDOM_RECORDING: return "BD-R random recording";
                    case SupportedProfiles.BDRE: return "BD-RE";
                }
                return "profile " + ((int)m_profile).ToString("X4") + "h";
            }
        }

        #region Drive and media state

        public SupportedProfiles CurrentProfile
        {
            get { return m_profile; }
        }

        public bool IsCDRW
        {
            get { return m_profile == SupportedProfiles.CDReWritable; }
        }

        /// <summary>
        /// Vendor and product, as INQUIRY gives them.
        /// </summary>
        public string DriveModel
        {
            get { return m_model; }
        }

        /// <summary>
        /// One line on the drive and its media, e.g. "VALVIDOR SIMULATED MMC - CD-R, blank".
        /// </summary>
        public string StatusString
        {
            get
            {
                string s = ((m_model.Length == 0) ? m_device.Name : m_model) + " - ";
                if (m_profile == SupportedProfiles.NoMedia)
                {
                    return s + "no disk";
                }
                DiskInformation di;
                if (m_device.ReadDiskInformation(out di) != Device.CommandStatus.Success)
                {
                    return s + MediaName + ", unreadable";
                }
                return s + MediaName + ", " + s_status_names[(int)di.DiskStatus];
            }
        }

        public bool IsBurnSupported
        {
            get { return m_ops != null && m_ops.IsBurnSupported; }
        }

        public bool IsEraseSupported
        {
            get { return m_ops != null && m_ops.IsEraseSupported; }
        }

        /// <summary>
        /// The sectors a burn can fill; 0 when the media cannot be written.
        /// </summary>
        public long WritableCapacityInSectors
        {
            get { return (m_ops == null) ? 0 : m_ops.WritableCapacityInSectors; }
        }

        /// <summary>
        /// The size of the drive's write buffer in bytes, as last read; 0 when not known.
        /// </summary>
        public int BufferLength
        {
            get { return m_buffer_length; }
        }

        /// <summary>
        /// The free bytes of the drive's write buffer, as last read.
        /// </summary>
        public int BufferAvailable
        {
            get { return m_buffer_available; }
        }

        /// <summary>
        /// The speed the last SendData wrote at; null before one has run.
        /// </summary>
        public SpeedInfo BurnSpeed
        {
            get { return m_burn_speed; }
        }

        /// <summary>
        /// The operation whose progress ProgressChanged reports.
        /// </summary>
        public ProgressText CurrentOperation
        {
            get { return m_operation; }
            set { m_operation = value; }
        }

        #endregion

        #region Forwarded to the media's operations

        /// <summary>
        /// The media's default options; null when it cannot be written.
        /// </summary>
        public DiskBurnOptions GetDefaultBurnOptions()
        {
            return (m_ops == null) ? null : m_ops.GetDefaultBurnOptions();
        }

        /// <summary>
        /// Shows the media's options dialog over options (the defaults when they are null or
        /// another media's); null when cancelled or when the media cannot be written.
        /// </summary>
        public DiskBurnOptions GetBurnOptions(DiskBurnOptions options)
        {
            if (m_ops == null)
            {
                return null;
            }
            return m_ops.GetBurnOptions(OptionsForMedia(options));
        }

        /// <summary>
        /// Burns the image with options (the defaults when they are null or another media's).
        /// </summary>
        public DiskOperationError BurnDisk(DiskBurnOptions options, DiskBurnImage image, out ulong bytes)
        {
            bytes = 0;
            if (m_ops == null)
            {
                return NoOperations();
            }
            return m_ops.BurnDisk(OptionsForMedia(options), image, out bytes);
        }

        public DiskOperationError Erase(EraseType et)
        {
            if (m_ops == null)
            {
                return NoOperations();
            }
            m_operation = new ProgressText("Erasing the disk", "Erasing");
            return m_ops.Erase(et);
        }

        /// <summary>
        /// The options when they are of the media's own class, else the media's defaults: the
        /// media can have changed since the options were made.
        /// </summary>
        private DiskBurnOptions OptionsForMedia(DiskBurnOptions options)
        {
            DiskBurnOptions defaults = m_ops.GetDefaultBurnOptions();
            return (options != null && options.GetType() == defaults.GetType()) ? options : defaults;
        }

        #endregion

        #region Drive commands

        /// <summary>
        /// The error for a command's status: null for GOOD, a ScsiDeviceError with the sense for
        /// CHECK CONDITION, a DeviceIoctlError when the command could not be sent.
        /// </summary>
        public static DiskOperationError CreateErrorObject(Device.CommandStatus cs, Device dev)
        {
            switch (cs)
            {
                case Device.CommandStatus.Success:
                    return null;
                case Device.CommandStatus.CheckCondition:
                    return new ScsiDeviceError(dev);
                case Device.CommandStatus.IoctlFailed:
                    return new DeviceIoctlError("DeviceIoControl", dev.LastError);
            }
            return new BurnerError("the drive ended a command with SCSI status " + ((int)cs).ToString("X2") + "h");
        }

        /// <summary>
        /// Waits until the drive is ready.
        /// </summary>
        public DiskOperationError MakeDriveReady()
        {
            return CreateErrorObject(WaitForDeviceReady(false), m_device);
        }

        /// <summary>
        /// Polls TEST UNIT READY while the drive says it is becoming ready or busy with a format,
        /// blank, close or long write (ASC 04h, ASCQ 01h, 04h, 07h, 08h); with progress each poll
        /// raises ProgressChanged with the percent the sense data gives. Returns the last status.
        /// </summary>
        public Device.CommandStatus WaitForDeviceReady(bool progress)
        {
            bool log = m_device.LogSenseState;
            bool ready;
            Device.CommandStatus cs;
            m_device.LogSenseState = false;
            while ((cs = m_device.TestUnitReady(out ready)) == Device.CommandStatus.CheckCondition && IsBusy())
            {
                if (progress && m_device.GetSenseProgress() >= 0)
                {
                    OnProgress(m_device.GetSenseProgress());
                }
                Thread.Sleep(PollInterval);
            }
            m_device.LogSenseState = log;
            if (progress && cs == Device.CommandStatus.Success)
            {
                OnProgress(100);
            }
            return cs;
        }

        private bool IsBusy()
        {
            byte ascq = m_device.GetSenseAscq();
            return m_device.GetSenseAsc() == 0x04 && (ascq == 0x01 || ascq == 0x04 || ascq == 0x07 || ascq == 0x08);
        }

        /// <summary>
        /// The write speeds the drive offers for the media, fastest first.
        /// </summary>
        public IList<SpeedInfo> GetWriteSpeeds(SpeedInfo.SpeedMediaType type)
        {
            List<SpeedInfo> list = new List<SpeedInfo>();
            IList<WriteSpeedDescriptor> speeds;
            if (m_device.GetWriteSpeeds(out speeds) == Device.CommandStatus.Success)
            {
                foreach (WriteSpeedDescriptor d in speeds)
                {
                    SpeedInfo si = new SpeedInfo(type, d.WriteSpeed);
                    if (!list.Contains(si))
                    {
                        list.Add(si);
                    }
                }
            }
            list.Sort(delegate(SpeedInfo a, SpeedInfo b) { return b.KBytesPerSecond.CompareTo(a.KBytesPerSecond); });
            return list;
        }

        /// <summary>
        /// Sets the write speed: SET CD SPEED on CD media, SET STREAMING on the others. A null
        /// or 0 speed asks for the fastest.
        /// </summary>
        public DiskOperationError SetSpeed(SpeedInfo speed)
        {
            int kbps = (speed == null || speed.KBytesPerSecond == 0) ? int.MaxValue : speed.KBytesPerSecond;
            Device.CommandStatus cs;
            if (MediaType == SpeedInfo.SpeedMediaType.CD)
            {
                cs = m_device.SetCdSpeed(0xffff, (ushort)Math.Min(kbps, 0xffff));
            }
            else
            {
                cs = m_device.SetStreaming((int)Math.Max(0, WritableCapacityInSectors - 1), int.MaxValue, kbps);
            }
            return CreateErrorObject(cs, m_device);
        }

        /// <summary>
        /// Reads the drive's write buffer size and free bytes into BufferLength and
        /// BufferAvailable.
        /// </summary>
        public DiskOperationError ReadBufferLevels()
        {
            int length;
            int available;
            Device.CommandStatus cs = m_device.ReadBufferCapacity(out length, out available);
            if (cs == Device.CommandStatus.Success)
            {
                m_buffer_length = length;
                m_buffer_available = available;
            }
            return CreateErrorObject(cs, m_device);
        }

        public DiskOperationError CloseTrackSession(Device.CloseTrackSessionType type, ushort number)
        {
            return CreateErrorObject(m_device.CloseTrackSession(false, type, number), m_device);
        }

        /// <summary>
        /// Has the drive record its buffer; with immed it waits for the drive afterwards.
        /// </summary>
        public DiskOperationError SynchronizeCache(bool immed)
        {
            Device.CommandStatus cs = m_device.SynchronizeCache(immed);
            if (cs == Device.CommandStatus.Success && immed)
            {
                cs = WaitForDeviceReady(false);
            }
            return CreateErrorObject(cs, m_device);
        }

        /// <summary>
        /// Formats the disk and waits for the format to end, with progress.
        /// </summary>
        public DiskOperationError FormatUnit(FormatParameterList fpl)
        {
            m_operation = new ProgressText("Formatting the disk", "Formatting");
            Device.CommandStatus cs = m_device.FormatUnit(fpl);
            if (cs == Device.CommandStatus.Success)
            {
                cs = WaitForDeviceReady(true);
            }
            return CreateErrorObject(cs, m_device);
        }

        public DiskOperationError EjectDisk()
        {
            return CreateErrorObject(m_device.StartStopUnit(false, Device.PowerControl.Active, Device.StartState.Eject), m_device);
        }

        /// <summary>
        /// Whether the drive has the feature and whether it is current for the media.
        /// </summary>
        public FeatureState GetFeatureState(Feature.FeatureType type)
        {
            ushort profile;
            IList<Feature> features;
            if (m_device.GetConfiguration(Device.GetConfigurationType.OneFeature, (ushort)type, out profile, out features) == Device.CommandStatus.Success)
            {
                foreach (Feature f in features)
                {
                    if (f.Type == type)
                    {
                        return f.Current ? FeatureState.Current : FeatureState.Supported;
                    }
                }
            }
            return FeatureState.NotSupported;
        }

        /// <summary>
        /// Whether buffer underrun protection works for the media: the BUF bit of a current
        /// track at once, session at once or DVD-R write feature.
        /// </summary>
        public DiskOperationError GetBurnProofSetting(out bool on)
        {
            on = false;
            ushort profile;
            IList<Feature> features;
            Device.CommandStatus cs = m_device.GetConfiguration(Device.GetConfigurationType.CurrentFeatures, (ushort)Feature.FeatureType.TrackAtOnce, out profile, out features);
            foreach (Feature f in features)
            {
                on |= f.BurnProof;
            }
            return CreateErrorObject(cs, m_device);
        }

        /// <summary>
        /// The sizes of a BD-R: the most blocks of layer 0 and layer 1 (0 for a single layer
        /// disk, the only kind READ FORMAT CAPACITIES tells apart) and the user blocks of the
        /// default format with spare areas (the current size once formatted).
        /// </summary>
        public DiskOperationError GetBDRLogicalDiskSizes(out long l0max, out long l1max, out long usable)
        {
            IList<CapacityDescriptor> caps;
            Device.CommandStatus cs = m_device.ReadFormatCapacities(true, out caps);
            l0max = caps[0].NumberOfBlocks;
            l1max = 0;
            usable = l0max;
            for (int i = 1; i < caps.Count; i++)
            {
                if (caps[i].FormatType == FormatParameterList.UnitFormatType.BDFormatMedia)
                {
                    usable = caps[i].NumberOfBlocks;
                    break;
                }
            }
            return CreateErrorObject(cs, m_device);
        }

        /// <summary>
        /// The three user sizes a BD-RE can be formatted to (with the most, the default and the
        /// least spare area), smallest first; the current size where the drive offers fewer.
        /// </summary>
        public DiskOperationError GetBDRELogicalDiskSizes(out long small, out long middle, out long large)
        {
            IList<CapacityDescriptor> caps;
            Device.CommandStatus cs = m_device.ReadFormatCapacities(true, out caps);
            List<long> sizes = new List<long>();
            for (int i = 1; i < caps.Count; i++)
            {
                if (caps[i].FormatType == FormatParameterList.UnitFormatType.BDRE)
                {
                    sizes.Add(caps[i].NumberOfBlocks);
                }
            }
            sizes.Sort();
            while (sizes.Count < 3)
            {
                sizes.Add((sizes.Count == 0) ? caps[0].NumberOfBlocks : sizes[sizes.Count - 1]);
            }
            small = sizes[0];
            middle = sizes[1];
            large = sizes[2];
            return CreateErrorObject(cs, m_device);
        }

        #endregion

        #region Sending data

        public DiskOperationError SendData(DataGenerator gen, DiskBurnImage image, bool progress)
        {
            return SendData(gen, image.DataToSend, progress);
        }

        public DiskOperationError SendData(DataGenerator gen, TrackBurnImage track, bool progress)
        {
            return SendData(gen, track.DataToSend, progress);
        }

        /// <summary>
        /// Runs the generator's sources on a thread of their own, into the buffers of a pool, and
        /// writes each buffer here, in order, at its address. With progress each percent of the
        /// total sectors raises ProgressChanged. The drive's buffer levels are read after every
        /// write and the speed of the whole send becomes BurnSpeed. The first failing write, or
        /// else the source's exception, is the result.
        /// </summary>
        private DiskOperationError SendData(DataGenerator gen, long total, bool progress)
        {
            DiskOperationError error = null;
            DateTime start = DateTime.Now;
            long written = 0;
            long bytes = 0;
            int percent = -1;
            m_operation = new ProgressText("Writing the data to the disk", "Burning");
            using (WriteBufferPool pool = gen.CreatePool())
            {
                Thread reader = new Thread(delegate() { gen.Generate(pool); });
                reader.IsBackground = true;
                reader.Start();
                WriteBuffer w;
                while (error == null && (w = pool.GetFullBuffer()) != null)
                {
                    error = Write(w);
                    written += w.DataSize;
                    bytes += (long)w.DataSize * w.SectorSize;
                    pool.ReturnBuffer(w);
                    ReadBufferLevels();
                    int now = (int)Math.Min(100, written * 100 / Math.Max(1, total));
                    if (progress && now != percent)
                    {
                        percent = now;
                        OnProgress(percent);
                    }
                }
                pool.Cancel();
                reader.Join();
            }
            double seconds = Math.Max(0.001, (DateTime.Now - start).TotalSeconds);
            m_burn_speed = new SpeedInfo(MediaType, (int)(bytes / seconds / 1000));
            return (error != null) ? error : gen.Error;
        }

        /// <summary>
        /// One WRITE(10) of the buffer, sent again while the drive says a long write is still in
        /// progress (04h/08h), for at most ten seconds.
        /// </summary>
        private DiskOperationError Write(WriteBuffer w)
        {
            Device.CommandStatus cs;
            int tries = 0;
            while ((cs = m_device.Write((int)w.LogicalBlockAddress, w.DataSize, w.BufferPtr, w.DataSize * w.SectorSize)) == Device.CommandStatus.CheckCondition
                && m_device.GetSenseAsc() == 0x04 && m_device.GetSenseAscq() == 0x08 && tries++ < 1000)
            {
                Thread.Sleep(10);
            }
            return CreateErrorObject(cs, m_device);
        }

        private SpeedInfo.SpeedMediaType MediaType
        {
            get
            {
                if (m_profile <= SupportedProfiles.CDReWritable)
                {
                    return SpeedInfo.SpeedMediaType.CD;
                }
                return (m_profile >= SupportedProfiles.BD_R_SEQUENTIAL_RECORDING) ? SpeedInfo.SpeedMediaType.BD : SpeedInfo.SpeedMediaType.DVD;
            }
        }

        private void OnProgress(int percent)
        {
            ProgressChangedEventHandler handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new ProgressChangedEventArgs(percent, m_operation));
            }
        }

        #endregion
    }
}
