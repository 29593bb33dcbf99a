using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Valvidor.Audio;
using Valvidor.Audio.Acm;
using Valvidor.Burner;
using Valvidor.Burner.CD;
using Valvidor.Controls;
using Valvidor.Logging;
using Valvidor.Scsi;

namespace Valvidor.CreateAudioDisk
{
    /// <summary>
    /// Main window: WAV and MP3 files become the audio tracks of a disk, the property grid edits
    /// the disk's CD-Text, and Burn Disk writes both, session at once, to the CD in the selected
    /// drive on a worker thread while the GUI thread shows the progress.
    /// </summary>
    public class CreateAudioDiskForm : ValvidorBurnBaseForm
    {
        private Label CDDriveLabel;
        private DriveSelector DeviceSelector;
        private Label Status;
        private ListView TrackList;
        private Button AddTracks;
        private Button RemoveTracks;
        private PropertyGrid DiskText;
        private Button Record;
        private TextProgressBar ProgressControl;
        private LoggerWindow LoggerWindow;

        private DeviceManager m_device_mgr;
        private Device m_device;
        private Drive m_drive;
        private AcmManager m_acm_mgr;
        private CDTextDiskProps m_disk_text;
        private DiskBurnImage m_image;
        private DiskBurnOptions m_options;
        private Thread m_burner_thread;

        private void InitializeComponent()
        {
            CDDriveLabel = new Label();
            DeviceSelector = new DriveSelector();
            Status = new Label();
            TrackList = new ListView();
            AddTracks = new Button();
            RemoveTracks = new Button();
            DiskText = new PropertyGrid();
            Record = new Button();
            ProgressControl = new TextProgressBar();
            LoggerWindow = new LoggerWindow();
            SuspendLayout();

            CDDriveLabel.Text = "CD Drive:";
            CDDriveLabel.SetBounds(12, 15, 60, 16);
            DeviceSelector.SetBounds(78, 12, 300, 21);
            DeviceSelector.SelectionChanged += new EventHandler<EventArgs>(DeviceSelector_SelectionChanged);
            Status.SetBounds(390, 15, 338, 16);

            TrackList.SetBounds(12, 44, 420, 220);
            TrackList.View = View.Details;
            TrackList.FullRowSelect = true;
            TrackList.Columns.Add("Audio File (one track each)", 330);
            TrackList.Columns.Add("Length", 70);
            AddTracks.Text = "Add...";
            AddTracks.SetBounds(12, 270, 75, 23);
            AddTracks.Click += new EventHandler(AddTracks_Click);
            RemoveTracks.Text = "Remove";
            RemoveTracks.SetBounds(93, 270, 75, 23);
            RemoveTracks.Click += new EventHandler(RemoveTracks_Click);

            DiskText.SetBounds(444, 44, 284, 249);
            DiskText.ToolbarVisible = false;

            ProgressControl.SetBounds(12, 302, 620, 23);
            ProgressControl.AddPercent = true;
            ProgressControl.ColorText = Color.Black;
            Record.Text = "Burn Disk";
            Record.SetBounds(644, 302, 84, 23);
            Record.Click += new EventHandler(Record_Click);

            LoggerWindow.SetBounds(12, 334, 716, 170);
            LoggerWindow.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            LoggerWindow.View = View.Details;
            LoggerWindow.FullRowSelect = true;

            ClientSize = new Size(740, 516);
            Controls.AddRange(new Control[] { CDDriveLabel, DeviceSelector, Status, TrackList, AddTracks, RemoveTracks, DiskText, ProgressControl, Record, LoggerWindow });
            Text = "Create Audio Disk";
            ResumeLayout(false);
        }

        /// <summary>
        /// Lays out the window, finds the drives and the audio converters, and selects the drive
        /// used last.
        /// </summary>
        public CreateAudioDiskForm()
        {
            InitializeComponent();

            LoggerWindow.SetupColumns();
            LoggerWindow.Sink = m_memorysink;

            m_device_mgr = new DeviceManager(m_logger);
            m_device_mgr.ScanForDevices();
            m_acm_mgr = new AcmManager(m_logger);

            m_logger.LogMessage(new UserMessage(UserMessage.Category.Status, 0, "Audio Disk Creator Version " + GetVersion()));
            TellLogFile();

            m_disk_text = new CDTextDiskProps();
            DiskText.SelectedObject = m_disk_text;
            ProgressControl.Font = GetProgressBarFont(ProgressControl.Font);

            DeviceSelector.Manager = m_device_mgr;
            DeviceSelector.SelectByDriveLetter(GetStartupString("General:DefaultDeviceName", string.Empty));
        }

        /// <summary>
        /// A disk came or went: the drive is read again, unless a burn is running.
        /// </summary>
        protected override void OnMediaArrived()
        {
            if (m_burner_thread == null)
            {
                InitializeToSelection();
            }
        }

        protected override void OnMediaRemoved()
        {
            if (m_burner_thread == null)
            {
                InitializeToSelection();
            }
        }

        private void DeviceSelector_SelectionChanged(object sender, EventArgs args)
        {
            InitializeToSelection();

            if (DeviceSelector.SelectedDevice != null)
            {
                SetStartupString("General:DefaultDeviceName", DeviceSelector.SelectedDevice.DeviceLetter);
            }
        }

        /// <summary>
        /// Opens the selected drive, unless it is the one open already, reads its media and shows
        /// its status. A drive that cannot be opened or read is closed, so a null m_drive means
        /// that there is no usable drive.
        /// </summary>
        private void InitializeToSelection()
        {
            DeviceInfo selection = DeviceSelector.SelectedDevice;

            if (m_drive != null && (selection == null || selection.DeviceName != m_drive.Device.Name))
            {
                CloseDrive();
            }

            if (selection != null && m_drive == null)
            {
                m_device = new Device(m_logger);
                if (m_device.Open(selection.DeviceName))
                {
                    m_drive = new Drive(m_device);
                }
            }

            if (m_drive == null || m_drive.Initialize() != null)
            {
                CloseDrive();
                Status.Text = "No Drive Selected";
            }
            else
            {
                Status.Text = m_drive.StatusString;
            }
        }

        private void CloseDrive()
        {
            if (m_device != null)
            {
                m_device.Dispose();
            }

            m_drive = null;
            m_device = null;
        }

        private void AddTracks_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Multiselect = true;
            dlg.Filter = "Audio Files (*.wav;*.mp3)|*.wav;*.mp3|All files (*.*)|*.*";
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                AddFiles(dlg.FileNames);
            }
        }

        /// <summary>
        /// Each file becomes a track at the end of the list, once its audio has been read through
        /// to its length. A file that is not audio, or whose audio cannot be converted to CD
        /// audio, is refused with a message and the others are still added.
        /// </summary>
        private void AddFiles(string[] files)
        {
            foreach (string file in files)
            {
                AcmReader reader;
                short lmin, lmax, rmin, rmax;

                try
                {
                    reader = AcmReader.Create(m_acm_mgr, file);
                }
                catch (InvalidFileFormat ex)
                {
                    MessageBox.Show("The file '" + file + "' cannot be added - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }

                if (!reader.ScanInputFile(out lmin, out lmax, out rmin, out rmax))
                {
                    MessageBox.Show("The file '" + file + "' cannot be converted to CD audio", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    continue;
                }

                // CD audio is 176400 bytes a second.
                long seconds = reader.ByteCount / 176400;
                ListViewItem item = new ListViewItem(new string[] { Path.GetFileName(file), (seconds / 60) + ":" + (seconds % 60).ToString("D2") });

                item.Tag = reader;
                TrackList.Items.Add(item);
            }
        }

        private void RemoveTracks_Click(object sender, EventArgs e)
        {
            while (TrackList.SelectedItems.Count > 0)
            {
                TrackList.Items.Remove(TrackList.SelectedItems[0]);
            }
        }

        /// <summary>
        /// Builds the disk from the track list and the CD-Text and starts the burner thread,
        /// once the list and the media in the drive are fit for an audio CD.
        /// </summary>
        private void Record_Click(object sender, EventArgs e)
        {
            if (TrackList.Items.Count == 0)
            {
                MessageBox.Show("You did not add any audio files.  Please add the WAV or MP3 files to record to disk", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (m_drive == null)
            {
                MessageBox.Show("No Drive Selected", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The drive is read again so the checks below see the media that is loaded now.
            DiskOperationError status = m_drive.Initialize();

            if (status != null)
            {
                MessageBox.Show(status.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!m_drive.IsBurnSupported)
            {
                MessageBox.Show("The media loaded in the drive is not supported!", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (m_drive.CurrentProfile != Drive.SupportedProfiles.CDRecordable && m_drive.CurrentProfile != Drive.SupportedProfiles.CDReWritable)
            {
                MessageBox.Show("An audio disk can only be burned on a CD-R or CD-RW.  Please insert one and press 'Burn Disk' again", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A CD-RW that is not blank is burned only after the quick erase that the user agrees to.
            DiskInformation info;
            bool erase = false;
            if (m_drive.CurrentProfile == Drive.SupportedProfiles.CDReWritable &&
                m_device.ReadDiskInformation(out info) == Device.CommandStatus.Success && info.DiskStatus != DiskInformation.DiskStatusType.Empty)
            {
                if (MessageBox.Show("The disk in the drive is not erased.  Do you wish to erase the disk?", "Erase", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    MessageBox.Show("Insert a blank disk and press 'Burn Disk' again.");
                    return;
                }
                erase = true;
            }

            m_image = new DiskBurnImage(m_logger);
            foreach (ListViewItem item in TrackList.Items)
            {
                m_image.AddTrack(new TrackBurnImage(TrackBurnImage.TrackType.Audio, new AudioDataSource((AudioReader)item.Tag)));
            }
            AddDiskText(m_image);

            m_options = new CDR_RWDiskBurnOptions(m_drive.GetDefaultBurnOptions().Speed, false, CDR_RWDiskBurnOptions.BurnType.SessionAtOnce, erase);

            EnableControls(false);
            m_burner_thread = new Thread(new ThreadStart(RecordProc));
            m_burner_thread.Start();
        }

        /// <summary>
        /// Puts every CD-Text field that has a value on the disk, in one English block.
        /// </summary>
        private void AddDiskText(DiskBurnImage image)
        {
            CDTextField.TextFieldType[] types =
            {
                CDTextField.TextFieldType.Title, CDTextField.TextFieldType.Performer, CDTextField.TextFieldType.Songwriter,
                CDTextField.TextFieldType.Composer, CDTextField.TextFieldType.Arranger, CDTextField.TextFieldType.Message,
                CDTextField.TextFieldType.Genre
            };
            CDTextData[] values =
            {
                m_disk_text.Title, m_disk_text.Performer, m_disk_text.Songwriter, m_disk_text.Composer,
                m_disk_text.Arranger, m_disk_text.Message, m_disk_text.Genre
            };

            for (int i = 0; i < types.Length; i++)
            {
                if (values[i] != null && values[i].DataLength > 0)
                {
                    // The language goes first: fields without one make no block.
                    if (image.CDTextLanguageCount == 0)
                    {
                        image.AddCDTextLanguage(CDTextEncoderDecoder.LanguageType.English);
                    }
                    image.AddCDTextField(new CDTextField(types[i], 0, values[i]));
                }
            }
        }

        private void EnableControls(bool enable)
        {
            DeviceSelector.Enabled = enable;
            TrackList.Enabled = enable;
            AddTracks.Enabled = enable;
            RemoveTracks.Enabled = enable;
            DiskText.Enabled = enable;
            Record.Enabled = enable;
        }

        /// <summary>
        /// Burner thread: burns the disk and ejects it when the burn succeeded, then hands the
        /// result to the GUI thread.
        /// </summary>
        private void RecordProc()
        {
            ulong bytes;

            m_drive.ProgressChanged += new ProgressChangedEventHandler(ProgressHandler);
            DiskOperationError status = m_drive.BurnDisk(m_options, m_image, out bytes);

            if (status == null)
            {
                m_drive.EjectDisk();
            }
            m_drive.ProgressChanged -= new ProgressChangedEventHandler(ProgressHandler);

            Invoke(new Action<DiskOperationError>(Done), new object[] { status });
        }

        /// <summary>
        /// Runs on the GUI thread once the burner thread is finished; a null status means
        /// success.
        /// </summary>
        private void Done(DiskOperationError status)
        {
            string message;

            if (status == null)
            {
                message = "The burn operation completed successfully\r\n";
                message = message + "Target Speed: " + m_options.Speed + "\r\n";
                message = message + "Actual Speed: " + m_drive.BurnSpeed;
            }
            else
            {
                message = "The burn operation failed - " + status.Message;
            }

            m_burner_thread = null;
            EnableControls(true);

            // The media events of the burn's own eject came while it ran and were ignored.
            InitializeToSelection();

            MessageBox.Show(message, (status == null) ? "Operation Complete" : "Error!", MessageBoxButtons.OK,
                (status == null) ? MessageBoxIcon.Information : MessageBoxIcon.Error);
        }

        /// <summary>
        /// Shows the drive's progress; raised on the burner thread, which waits until the GUI
        /// has shown it.
        /// </summary>
        private void ProgressHandler(object sender, ProgressChangedEventArgs args)
        {
            if (InvokeRequired)
            {
                Invoke(new ProgressChangedEventHandler(ProgressHandler), new object[] { sender, args });
                return;
            }

            ProgressControl.Value = args.ProgressPercentage;

            if (args.UserState is ProgressText)
            {
                ProgressText text = (ProgressText)args.UserState;

                ProgressControl.Text = text.LongName;
                Text = text.ShortName + " ( " + args.ProgressPercentage + "% )";
            }
            else if (args.UserState is string)
            {
                ProgressControl.Text = (string)args.UserState;
            }
        }
    }
}
