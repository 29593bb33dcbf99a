/*
 * Windows Forms front end that lets the user pick an optical drive and then blank a rewritable
 * disc or format a BD-RE or DVD-RAM disc. Picking a device, or a media change, runs
 * InitializeSelection, which opens the drive, reads its current profile and shows the matching
 * option group; the option controls write their choices into fields. Erase_Click checks the disk,
 * starts a one-second timer and the background worker. EraseWorker_DoWork dispatches on the
 * profile and leaves its outcome in m_exit_status. Drive progress and timer ticks are marshalled
 * to the UI thread, and RunWorkerCompleted re-enables the controls, reports the status and
 * rebuilds the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Valvidor.Burner;
using Valvidor.Controls;
using Valvidor.Scsi;
using Valvidor.Logging;

namespace Valvidor.EraseDisk
{
	/// <summary>
	/// Main form of the disk erase utility.
	/// </summary>
	public class EraseDiskForm : ValvidorBurnBaseForm
	{
		/// <summary>
		/// Scanned once in the constructor and handed to DeviceSelector; Erase_Click uses its
		/// device count to choose which message to show when no drive is open.
		/// </summary>
		private DeviceManager    m_dev_mgr;
		/// <summary>
		/// Drive for the current selection, or null when nothing is selected or opening or
		/// initializing failed. InitializeSelection disposes and replaces it, and the worker thread
		/// uses it while an operation runs.
		/// </summary>
		private Drive            m_drive;
		/// <summary>
		/// Quick versus full blanking for media that is neither BD-RE nor DVD-RAM; written by the
		/// Quick and Full handlers and read by EraseWorker_DoWork.
		/// </summary>
		private bool             m_quick;
		/// <summary>
		/// BD-RE defect handling chosen by the three radio buttons; FormatBDRE turns it into a
		/// format subtype.
		/// </summary>
		private DefectProcessingType m_defect_processing;
		
		/// <summary>
		/// Outcome of the last operation, where null means success; written on the worker thread
		/// and read in RunWorkerCompleted.
		/// </summary>
		private DiskOperationError    m_exit_status;

		/// <summary>
		/// Set when an operation starts; TimerTick subtracts it from the current time.
		/// </summary>
		private DateTime         m_start;
		/// <summary>
		/// Ticks once per second during an operation; its Tag carries this form so the static
		/// TimerTickHandler can reach it.
		/// </summary>
		private Timer            m_timer;
		/// <summary>
		/// Block count parsed from the selected UserDataAreaSize item and passed to the drive as
		/// NumberOfBlocks, cast to uint.
		/// </summary>
		private long             m_user_data_area_size;

		/// <summary>
		/// This enumeration defines the list of defect processing types which are supported by this utility.
		/// </summary>
		private enum DefectProcessingType
		{
			/// <summary>
			/// Keep defects from previous formats of this disk
			/// </summary>
			KeepExistingDefects,

			/// <summary>
			/// Ignore defects from prevous formats of this disk
			/// </summary>
			RemoveAllDefects,

			/// <summary>
			/// Certify the media and reset the defect list.
			/// </summary>
			RescanForDefects

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button Erase;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton Quick;
		private System.Windows.Forms.RadioButton Full;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label ElapsedTime;
		private LoggerWindow LoggerWindow;
		private TextProgressBar Progress;
		private BackgroundWorker EraseWorker;
		private CheckBox ShowDebugMessages;
		private ComboBox DebugLevel;
		private Label label3;
		private GroupBox CDRW_DVDRWGroup;
		private GroupBox BDREGroup;
		/// <summary>
		/// radioButton1, radioButton2 and radioButton3 select RemoveAllDefects, KeepExistingDefects
		/// and RescanForDefects through their CheckedChanged handlers.
		/// </summary>
		private RadioButton radioButton1;
		private Label label4;
		private RadioButton radioButton3;
		private RadioButton radioButton2;
		private ComboBox UserDataAreaSize;
		private DriveSelector DeviceSelector;
		private GroupBox DVDRamGroupBox;
		private CheckBox CertifyMedia;

		/// <summary>
		/// Constructor for the form
		/// </summary>
		public EraseDiskForm()
		{
			// Matches the Quick button, which the designer sets as checked.
			m_quick = true;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			LoggerWindow.SetupColumns();
			// The log window shows the messages held in the memory sink.
			LoggerWindow.Sink = m_memorysink;
			
			m_logger.LogMessage(new UserMessage(UserMessage.Category.Status, 0, "CD-RW Disk Eraser Version " + GetVersion()));
			TellLogFile();

			Progress.Font = GetProgressBarFont(Progress.Font);

			// Scan for all our devices
			m_dev_mgr = new DeviceManager(m_logger);
			// Devices are scanned before the manager is given to the selector, so the selector has
			// a list to offer.
			m_dev_mgr.ScanForDevices();
			DeviceSelector.Manager         = m_dev_mgr;
			// SelectionChanged and SelectionCanceled both rebuild the selection; BeginSelection
			// releases the open drive first.
			DeviceSelector.SelectionChanged += new EventHandler<EventArgs>(DeviceSelector_SelectionChanged);
			DeviceSelector.SelectionCanceled += new EventHandler<EventArgs>(DeviceSelector_SelectionCanceled);
			DeviceSelector.BeginSelection += new EventHandler<EventArgs>(DeviceSelector_BeginSelection);

			// Restores the device that InitializeSelection saved under this key after its last
			// successful selection.
			DeviceSelector.SelectByDriveLetter(GetStartupString("General:DefaultDeviceName", String.Empty));

			// The CheckedChanged handler is already attached by InitializeComponent, so if this
			// changes the value it runs ShowDebugMessages_CheckedChanged, which applies the same
			// sink state and saves the settings.
			if (m_logger.HasSink(UserMessage.Category.Debug))
			{
				ShowDebugMessages.Checked = true;
			}
			else
			{
				ShowDebugMessages.Checked = false;
			}

			// The combo items run from "Level 0" to "Level 9", so index n is level n; a change
			// here also fires DebugLevel_SelectedIndexChanged.
			DebugLevel.SelectedIndex = m_logger.GetLevel(UserMessage.Category.Debug);

			// Setup the progress bar.
			Progress.Value = 0;

			// Setup the timer
			m_timer = new Timer();

			EraseWorker.DoWork                   += new DoWorkEventHandler(EraseWorker_DoWork);
			EraseWorker.RunWorkerCompleted       += new RunWorkerCompletedEventHandler(EraseWorker_RunWorkerCompleted);
		}


		/// <summary>
		/// This is the on closing method for this form.  When closing, we shall attempt to cancel
		/// any outstanding background processes.  We will then wait for them to end.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// CancelAsync only raises a flag on the worker, so the loop below is what actually
			// waits for the worker to finish before the base class closes the form.
			if (EraseWorker.IsBusy)
			{
				EraseWorker.CancelAsync();
			}
			while (EraseWorker.IsBusy)
			{
				// The worker's progress calls and its completion need this thread's messages.
				Application.DoEvents();
			}
			
			base.OnClosing(e);
		}

		/// <summary>
		/// This method is called when media arrives
		/// </summary>
		protected override void OnMediaArrived()
		{
			// While an operation runs, InitializeSelection would dispose the drive the worker is
			// using, so media events are ignored until it completes.
			if (EraseWorker.IsBusy)
			{
				return;
			}
			InitializeSelection();
		}

		/// <summary>
		/// This method is called when media is removed
		/// </summary>
		protected override void OnMediaRemoved()
		{
			if (EraseWorker.IsBusy)
			{
				return;
			}
			InitializeSelection();
		}

		private void Quick_CheckedChanged(object sender, EventArgs e)
		{
			m_quick = true;
		}

		private void Full_CheckedChanged(object sender, EventArgs e)
		{
			m_quick = false;
		}

		private void EraseWorker_RunWorkerCompleted(object obj, RunWorkerCompletedEventArgs args)
		{
			// Runs on the UI thread once EraseWorker_DoWork returns or throws.
			EnableControls(true);
						
			m_timer.Stop();
			// Erase_Click attaches the handler again for the next operation.
			m_timer.Tick -= new EventHandler(TimerTickHandler);
			// The bar is filled and the title shows 100% whether the operation succeeded or
			// failed.
			Progress.Value = Progress.Maximum;
			this.TopLevelControl.Text = "Erase (" + Progress.Value.ToString() + "% complete)";

			string     message = "";
			string     caption = "Error!";

			MessageBoxIcon icon    = MessageBoxIcon.Hand;

			// A null status means success. Every path in EraseWorker_DoWork that runs a drive
			// command stores its result here; an exception it threw is the result instead.
			if (args.Error != null)
			{
				m_exit_status = new BurnerError(args.Error.Message);
			}
			if (m_exit_status == null)
			{
				// Only BD-RE gets the "format" wording; DVD-RAM and blanked media both get the
				// "erase" wording.
				if (m_drive.CurrentProfile == Drive.SupportedProfiles.BDRE)
				{
					message = "The format operation completed sucessfully";
				}
				else
				{
					message = "The erase operation completed sucessfully";
				}
				caption = "Operation Complete";
				icon    = MessageBoxIcon.Information;
			}
			else
			{
				message = m_exit_status.Message;
				caption = "Error!";
				icon    = MessageBoxIcon.Hand;
			}

			// The media events of the erase's own eject came while it ran and were ignored.
			InitializeSelection();

			MessageBox.Show(message, caption, MessageBoxButtons.OK, icon);

						
		}

		/// <summary>
		/// Formats the BD-RE. It refuses unformatted media unless rescan was chosen, then builds
		/// format parameters from the chosen size and defect option and stores the drive's result
		/// in m_exit_status.
		/// </summary>
		private void FormatBDRE()
		{
			Device.CommandStatus st;
			FormatParameterList param;
			DiskInformation      disk_info;

			// First we need to make sure the disk has been formatted
			m_drive.Device.LogSenseState = false;
			st 			  = m_drive.Device.ReadDiskInformation(out disk_info);
			m_drive.Device.LogSenseState = true;

			// This is the same rule InitializeSelection applies to the radio buttons. An
			// unformatted BD-RE can only take the rescan option.
			if ( disk_info.DiskStatus == DiskInformation.DiskStatusType.Unformatted && (m_defect_processing != DefectProcessingType.RescanForDefects))
			{
				m_exit_status = new BurnerError("This BD-RE disk has not been formatted.  You must choose 'Rescan For Defects' to initially format the disk");
				return;
			}

			// DCRT starts at 1, but each case of the switch sets it to 0.
			param                     = new FormatParameterList();
			param.IMMED               = 1;
			param.FOV                 = 1;
			param.DCRT                = 1;
			param.FormatType          = FormatParameterList.UnitFormatType.BDRE;
			param.Parameter           = 0;
			param.NumberOfBlocks      = (uint)m_user_data_area_size;

			// Keep maps to subtype 3, remove to subtype 1 and rescan to subtype 2.
			switch (m_defect_processing)
			{
				case DefectProcessingType.KeepExistingDefects:
					param.DCRT                = 0;
					param.FormatSubType       = 3;
					break;

				case DefectProcessingType.RemoveAllDefects:
					param.DCRT                = 0;
					param.FormatSubType       = 1;
					break;

				case DefectProcessingType.RescanForDefects:
					param.DCRT                = 0;
					param.FormatSubType       = 2;
					break;
			}

			m_exit_status = m_drive.FormatUnit(param);
		}

		/// <summary>
		/// Formats the DVD-RAM. It reads the format capacities, formats to the block count of the
		/// first descriptor, and on a failed read turns the command status into an error object
		/// instead.
		/// </summary>
		private void FormatDVDRam()
		{
			Device.CommandStatus st;
			FormatParameterList  param;
			IList<CapacityDescriptor> format_capacities;

			st = m_drive.Device.ReadFormatCapacities(true, out format_capacities);

			if (st != Device.CommandStatus.Success)
			{
				m_exit_status = Drive.CreateErrorObject(st, m_drive.Device);
				return;
			}

			param                     = new FormatParameterList();
			param.IMMED               = 1;
			param.FOV                 = 1;
			// Checking Certify Media clears DCRT; leaving it unchecked sets DCRT to 1.
			param.DCRT                = (this.CertifyMedia.Checked ? (byte)0 : (byte)1);
			param.FormatType          = FormatParameterList.UnitFormatType.FormatMedia;
			param.NumberOfBlocks      = format_capacities[0].NumberOfBlocks;
			param.Parameter           = 0x00000800;

			m_exit_status = m_drive.FormatUnit(param);
		}


		/// <summary>
		/// This method does the actual erase in the background thread.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void EraseWorker_DoWork(object sender, DoWorkEventArgs args)
		{
			// BD-RE and DVD-RAM return early, so the retry and the eject below only apply to
			// blanked media.
			if (m_drive.CurrentProfile == Drive.SupportedProfiles.BDRE)
			{
				FormatBDRE();
				return;
			}
			if (m_drive.CurrentProfile == Drive.SupportedProfiles.DVDRam)
			{
				FormatDVDRam();
				return;
			}

			Drive.EraseType    mode;

			mode               =  Drive.EraseType.Quick;
			if (m_quick == false)
			{
				mode = Drive.EraseType.Full;
			}

			m_exit_status = m_drive.Erase(mode);

			// For a SCSI error with ASC 4 and ASCQ 7 or 8, the cache is flushed and the erase is
			// retried once in the same mode; the retry's result replaces the first one.
			if (m_exit_status is ScsiDeviceError)
			{
				ScsiDeviceError scsi_error = (ScsiDeviceError)m_exit_status;
				if (scsi_error.ASC == 4 && (scsi_error.ASCQ == 8 || scsi_error.ASCQ == 7))
				{
					m_drive.Device.SynchronizeCache(false);  // force flush of the cache
					m_exit_status = m_drive.Erase(mode);
				}
			}

			// The disk is ejected after the blank whether it succeeded or failed.
			m_drive.EjectDisk();
		}
		
		/// <summary>
		/// This is our main event handler for when the erase button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Erase_Click(object sender, EventArgs e)
		{
			string msg;

			// With no drive open, the message tells apart a system with no devices from one where
			// none is selected.
			if (m_drive == null)
			{
				if (m_dev_mgr.DevicesFound.Count == 0)
				{
					MessageBox.Show("No CD/RW or DVD/RW devices were detected on your computer.");
				}
				else
				{
					MessageBox.Show("You must select a device before you can erase a disk.");
				}
				return;
			}

			ElapsedTime.Text      = "0:00";
			Progress.Minimum      = 0;
			Progress.Maximum      = 100;

			DiskInformation disk_info;

			// This read is a precondition for every media type; if it fails, the method returns
			// before any control is disabled.
			Device.CommandStatus st = m_drive.Device.ReadDiskInformation(out disk_info);

			if (st != Device.CommandStatus.Success)
			{
				msg = "Cannot read the disk information for drive '" + m_drive.DriveModel + "'";
				MessageBox.Show(msg, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			// Same three-way test as InitializeSelection, so any media for which the button was
			// enabled gets past it.
			if (m_drive.CurrentProfile == Drive.SupportedProfiles.BDRE || m_drive.CurrentProfile == Drive.SupportedProfiles.DVDRam || m_drive.IsEraseSupported)
			{
				EnableControls(false);
				if (m_drive.CurrentProfile == Drive.SupportedProfiles.BDRE)
				{
					string sel = (string)UserDataAreaSize.SelectedItem;
					// The items were made by long.ToString in InitializeSelection, which also
					// selects index 1, so SelectedItem is set and parses back to the same number.
					m_user_data_area_size = Int64.Parse(sel);
				}
				
				m_start               = DateTime.Now;
				m_timer.Interval      = 1000;	// 1000 milliseconds == 1second
				// Attached once per start and detached in RunWorkerCompleted, so a single handler
				// runs for each operation.
				m_timer.Tick          += new EventHandler(TimerTickHandler);
				m_timer.Tag           = this;

				m_timer.Start();

				// Attached to this drive object, which InitializeSelection replaces after the
				// operation completes.
				m_drive.ProgressChanged += new ProgressChangedEventHandler(UpdateProgress);

				// kick off the background thread
				EraseWorker.WorkerSupportsCancellation = true;
				EraseWorker.RunWorkerAsync();
				return;
			}

			msg  = "A disk of type '" + m_drive.CurrentProfile.ToString() + "' is in the drive, this type is not ";
			msg += "supported by the erase utility.";
			MessageBox.Show(msg, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			// The operation is refused, and the drive is told to allow medium removal.
			m_drive.Device.PreventAllowMediumRemoval(Device.PreventAllow.AllowRemoval);
		}

		/// <summary>
		/// Switches the device, erase, quick/full and debug controls together: off while an
		/// operation runs, back on in RunWorkerCompleted.
		/// </summary>
		private void EnableControls(bool val)
		{
			this.DeviceSelector.Enabled = val;
			this.Erase.Enabled          = val;
			this.Quick.Enabled          = val;
			this.Full.Enabled           = val;
			this.DebugLevel.Enabled     = val;
			this.ShowDebugMessages.Enabled = val;
		}


		private delegate void DoneDelegate(Device.CommandStatus status, uint errorcode);
		private delegate void SetProgressDelegate(int value);

		/// <summary>
		/// Has the same signature as UpdateProgress, so the method can re-enter itself through
		/// Invoke.
		/// </summary>
		private delegate void ProgressHandlerDelegate(object sender, ProgressChangedEventArgs args);

		/// <summary>
		/// This is the progress handler, is is called when progress is made by the background
		/// thread.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void UpdateProgress(object sender, ProgressChangedEventArgs args)
		{
			// Off the UI thread it re-enters itself through Invoke, which blocks the caller until
			// the UI has applied the update.
			if (this.InvokeRequired)
			{
				this.Invoke(new ProgressHandlerDelegate(UpdateProgress), new object[]{sender, args});
				return;
			}
			Progress.Value = args.ProgressPercentage;
			// A ProgressText puts its long name on the bar and its short name plus the percentage
			// in the title: a short name S at 40 gives "S ( 40% )".
			if (args.UserState is ProgressText)
			{
				ProgressText prog      = (ProgressText)args.UserState;

				Progress.Text      = prog.LongName;
				this.TopLevelControl.Text   = prog.ShortName + " ( " + args.ProgressPercentage.ToString() + "% )";
			}
			else if (args.UserState is string)
			{
				Progress.Text      = (string)args.UserState;
				this.TopLevelControl.Text   = (string)args.UserState;
			}
		}

		private delegate void TimerTickDelegate();

		/// <summary>
		/// 75 seconds shows as "1:15"; one hour, two minutes and five seconds shows as "1:02:05".
		/// </summary>
		private void TimerTick()
		{
			TimeSpan ts = DateTime.Now - m_start;

			if (ts.Hours > 0)
			{
				ElapsedTime.Text = ts.Hours.ToString() + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");
			}
			else
			{
				ElapsedTime.Text = ts.Minutes.ToString() + ":" + ts.Seconds.ToString("D2");
			}
		}

		/// <summary>
		/// Static, so the form comes from the Tag that Erase_Click sets. A Windows Forms timer
		/// raises Tick on the UI thread, so the direct call is the usual path.
		/// </summary>
		private static void TimerTickHandler(object sender, EventArgs args)
		{
			Timer timer                   = (Timer)sender;
			EraseDiskForm form   = (EraseDiskForm)timer.Tag;

			if (form.InvokeRequired)
			{
				form.Invoke(new TimerTickDelegate(form.TimerTick));
			}
			else
			{
				form.TimerTick();
			}
		}

		/// <summary>
		/// Adding or removing the debug sink controls whether debug messages reach the log window;
		/// the choice is saved either way.
		/// </summary>
		private void ShowDebugMessages_CheckedChanged(object sender, EventArgs e)
		{
			if (ShowDebugMessages.Checked)
			{
				m_logger.SetSink(UserMessage.Category.Debug, m_memorysink);
			}
			else
			{
				m_logger.RemoveSink(UserMessage.Category.Debug);
			}

			SaveLoggerSettings();
		}

		private void DebugLevel_SelectedIndexChanged(object sender, EventArgs e)
		{
			int level = DebugLevel.SelectedIndex;
			m_logger.SetLevel(UserMessage.Category.Debug, level);

			SaveLoggerSettings();
		}

		private void DeviceSelector_SelectionCanceled(object sender, EventArgs args)
		{
			InitializeSelection();
		}

		private void DeviceSelector_SelectionChanged(object sender, EventArgs e)
		{
			InitializeSelection();
		}

		/// <summary>
		/// Releases the open drive while the user picks another; InitializeSelection, which runs
		/// when the selection ends, opens the new one.
		/// </summary>
		void DeviceSelector_BeginSelection(object sender, EventArgs e)
		{
			if (m_drive != null)
			{
				m_drive.Dispose();
			}
		}


		/// <summary>
		/// This is the initialization method which is called when the form is created
		/// or when a new disk is inserted into the drive.
		/// </summary>
		private void InitializeSelection()
		{
			// The button stays disabled with this placeholder text unless a supported profile is
			// found below.
			Erase.Text = "------";
			Erase.Enabled = false;

			if (m_drive != null)
			{
				m_drive.Dispose();
			}
			m_drive = null;
			// With no selection, m_drive stays null, which Erase_Click checks.
			if (DeviceSelector.SelectedDevice == null)
			{
				return;
			}

			DiskOperationError error;

			Device dev = new Device(m_logger);
			// If opening fails, the device is disposed and m_drive stays null.
			if (dev.Open(DeviceSelector.SelectedDevice.DeviceName) == false)
			{
				dev.Dispose();
				MessageBox.Show("Cannot open device '" + DeviceSelector.SelectedDevice.DeviceName + "'", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			m_drive = new Drive(dev);

			// Initialize returns null on success; on failure the drive is disposed and cleared.
			error          = m_drive.Initialize();

			if (error != null)
			{
				m_drive.Dispose();
				m_drive = null;
				MessageBox.Show("Cannot initialize device '" + DeviceSelector.SelectedDevice.DeviceName + "' - " + error.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}


			// All three groups are hidden, then at most one is shown for the current profile.
			BDREGroup.Visible      = false;
			CDRW_DVDRWGroup.Visible      = false;
			DVDRamGroupBox.Visible = false;

			if (m_drive.CurrentProfile == Drive.SupportedProfiles.BDRE)
			{
				long small;
				long middle;
				long large;

				BDREGroup.Visible = true;
				Erase.Text        = "Format";
				Erase.Enabled     = true;

				// The three sizes fill the combo in order; index 1, the middle size, is the
				// default.
				m_drive.GetBDRELogicalDiskSizes(out small, out middle, out large);

				UserDataAreaSize.Items.Clear();
				UserDataAreaSize.Items.Add(small.ToString());
				UserDataAreaSize.Items.Add(middle.ToString());
				UserDataAreaSize.Items.Add(large.ToString());

				UserDataAreaSize.SelectedIndex = 1;
				radioButton1.Enabled           = true;
				radioButton2.Enabled           = true;
				// Checking this runs radioButton2_CheckedChanged, which sets m_defect_processing
				// to KeepExistingDefects.
				radioButton2.Checked           = true;  // default is to keep existing defects

				DiskInformation disk_info;

				m_drive.Device.LogSenseState = false;
				m_drive.Device.ReadDiskInformation(out disk_info);
				m_drive.Device.LogSenseState = true;

				// An unformatted disk forces the rescan option and disables the other two. This
				// runs after the default above, so it overrides it.
				if (disk_info.DiskStatus == DiskInformation.DiskStatusType.Unformatted)
				{
					radioButton3.Checked = true; // rescan for defects
					radioButton2.Enabled = false;
					radioButton1.Enabled = false;
				}
			}
			else if (m_drive.CurrentProfile == Drive.SupportedProfiles.DVDRam)
			{
				DVDRamGroupBox.Visible = true;
				Erase.Text        = "Format";
				Erase.Enabled     = true;
			}
			else if (m_drive.IsEraseSupported)
			{
				CDRW_DVDRWGroup.Text       = m_drive.CurrentProfile.ToString() + " Parameters";
				CDRW_DVDRWGroup.Visible    = true;
				Erase.Text        = "Erase";
				Erase.Enabled     = true;
			}

			// Reached only after the drive opened and initialized, including when its media is
			// unsupported; the constructor reads this key at the next start.
			SetStartupString("General:DefaultDeviceName", DeviceSelector.SelectedDevice.DeviceLetter);
		}

		private void radioButton1_CheckedChanged(object sender, EventArgs e)
		{
			m_defect_processing = DefectProcessingType.RemoveAllDefects;
		}

		private void radioButton2_CheckedChanged(object sender, EventArgs e)
		{
			m_defect_processing = DefectProcessingType.KeepExistingDefects;
		}

		private void radioButton3_CheckedChanged(object sender, EventArgs e)
		{
			m_defect_processing = DefectProcessingType.RescanForDefects;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Erase = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.Quick = new System.Windows.Forms.RadioButton();
			this.Full = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.ElapsedTime = new System.Windows.Forms.Label();
			this.LoggerWindow = new Valvidor.Controls.LoggerWindow();
			this.Progress = new Valvidor.Controls.TextProgressBar();
			this.EraseWorker = new System.ComponentModel.BackgroundWorker();
			this.ShowDebugMessages = new System.Windows.Forms.CheckBox();
			this.DebugLevel = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.CDRW_DVDRWGroup = new System.Windows.Forms.GroupBox();
			this.BDREGroup = new System.Windows.Forms.GroupBox();
			this.UserDataAreaSize = new System.Windows.Forms.ComboBox();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.label4 = new System.Windows.Forms.Label();
			this.DeviceSelector = new Valvidor.Controls.DriveSelector();
			this.DVDRamGroupBox = new System.Windows.Forms.GroupBox();
			this.CertifyMedia = new System.Windows.Forms.CheckBox();
			this.CDRW_DVDRWGroup.SuspendLayout();
			this.BDREGroup.SuspendLayout();
			this.DVDRamGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// Erase
			// 
			this.Erase.Location = new System.Drawing.Point(435, 20);
			this.Erase.Name = "Erase";
			this.Erase.Size = new System.Drawing.Size(75, 23);
			this.Erase.TabIndex = 8;
			this.Erase.Text = "Erase";
			this.Erase.UseVisualStyleBackColor = true;
			this.Erase.Click += new EventHandler(Erase_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(50, 13);
			this.label1.TabIndex = 6;
			this.label1.Text = "CD Drive";
			// 
			// Quick
			// 
			this.Quick.AutoSize = true;
			this.Quick.Checked = true;
			this.Quick.Location = new System.Drawing.Point(6, 19);
			this.Quick.Name = "Quick";
			this.Quick.Size = new System.Drawing.Size(83, 17);
			this.Quick.TabIndex = 10;
			this.Quick.TabStop = true;
			this.Quick.Text = "Quick Blank";
			this.Quick.UseVisualStyleBackColor = true;
			this.Quick.CheckedChanged += new EventHandler(Quick_CheckedChanged);
			// 
			// Full
			// 
			this.Full.AutoSize = true;
			this.Full.Location = new System.Drawing.Point(95, 19);
			this.Full.Name = "Full";
			this.Full.Size = new System.Drawing.Size(71, 17);
			this.Full.TabIndex = 11;
			this.Full.Text = "Full Blank";
			this.Full.UseVisualStyleBackColor = true;
			this.Full.CheckedChanged += new EventHandler(Full_CheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(10, 148);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(77, 13);
			this.label2.TabIndex = 12;
			this.label2.Text = "Elapsed Time: ";
			// 
			// ElapsedTime
			// 
			this.ElapsedTime.AutoSize = true;
			this.ElapsedTime.Location = new System.Drawing.Point(83, 148);
			this.ElapsedTime.Name = "ElapsedTime";
			this.ElapsedTime.Size = new System.Drawing.Size(28, 13);
			this.ElapsedTime.TabIndex = 13;
			this.ElapsedTime.Text = "0:00";
			// 
			// LoggerWindow
			// 
			this.LoggerWindow.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
			this.LoggerWindow.FullRowSelect = true;
			this.LoggerWindow.Location = new System.Drawing.Point(13, 203);
			this.LoggerWindow.MaximumLineCount = 2147483647;
			this.LoggerWindow.Name = "LoggerWindow";
			this.LoggerWindow.Sink = null;
			this.LoggerWindow.Size = new System.Drawing.Size(497, 296);
			this.LoggerWindow.TabIndex = 17;
			this.LoggerWindow.UseCompatibleStateImageBehavior = false;
			this.LoggerWindow.View = System.Windows.Forms.View.Details;
			// 
			// Progress
			// 
			this.Progress.AddPercent = true;
			this.Progress.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
			this.Progress.BackColor = System.Drawing.Color.White;
			this.Progress.BarInnerColorDark = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.Progress.BarInnerColorLight = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(192)))), ((int)(((byte)(32)))));
			this.Progress.BarOutlineColor = System.Drawing.Color.DarkGreen;
			this.Progress.ColorText = System.Drawing.Color.Black;
			this.Progress.DrawMode = Valvidor.Controls.TextProgressBar.DrawingMode.RaisedDark;
			this.Progress.Font = new System.Drawing.Font("Comic Sans MS", 10F, System.Drawing.FontStyle.Bold);
			this.Progress.Location = new System.Drawing.Point(12, 170);
			this.Progress.Margin = new System.Windows.Forms.Padding(2);
			this.Progress.Maximum = 100;
			this.Progress.Minimum = 0;
			this.Progress.Name = "Progress";
			this.Progress.PaintMode = Valvidor.Controls.TextProgressBar.PaintingMode.LightGradient;
			this.Progress.Size = new System.Drawing.Size(499, 28);
			this.Progress.StripeSpacing = 3;
			this.Progress.StripeWidth = 6;
			this.Progress.TabIndex = 19;
			this.Progress.Text = "Erase Disk";
			this.Progress.Value = 33;
			// 
			// ShowDebugMessages
			// 
			this.ShowDebugMessages.AutoSize = true;
			this.ShowDebugMessages.Checked = true;
			this.ShowDebugMessages.CheckState = System.Windows.Forms.CheckState.Checked;
			this.ShowDebugMessages.Location = new System.Drawing.Point(371, 147);
			this.ShowDebugMessages.Name = "ShowDebugMessages";
			this.ShowDebugMessages.Size = new System.Drawing.Size(139, 17);
			this.ShowDebugMessages.TabIndex = 18;
			this.ShowDebugMessages.Text = "Show Debug Messages";
			this.ShowDebugMessages.UseVisualStyleBackColor = true;
			this.ShowDebugMessages.CheckedChanged += new EventHandler(ShowDebugMessages_CheckedChanged);
			// 
			// DebugLevel
			// 
			this.DebugLevel.FormattingEnabled = true;
			this.DebugLevel.Items.AddRange(new object[] {
            "Level 0",
            "Level 1",
            "Level 2",
            "Level 3",
            "Level 4",
            "Level 5",
            "Level 6",
            "Level 7",
            "Level 8",
            "Level 9"});
			this.DebugLevel.Location = new System.Drawing.Point(216, 145);
			this.DebugLevel.Margin = new System.Windows.Forms.Padding(2);
			this.DebugLevel.Name = "DebugLevel";
			this.DebugLevel.Size = new System.Drawing.Size(150, 21);
			this.DebugLevel.TabIndex = 20;
			this.DebugLevel.SelectedIndexChanged += new EventHandler(DebugLevel_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(140, 148);
			this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(71, 13);
			this.label3.TabIndex = 21;
			this.label3.Text = "Debug Level:";
			// 
			// CDRW_DVDRWGroup
			// 
			this.CDRW_DVDRWGroup.Controls.Add(this.Quick);
			this.CDRW_DVDRWGroup.Controls.Add(this.Full);
			this.CDRW_DVDRWGroup.Location = new System.Drawing.Point(12, 56);
			this.CDRW_DVDRWGroup.Name = "CDRW_DVDRWGroup";
			this.CDRW_DVDRWGroup.Size = new System.Drawing.Size(491, 84);
			this.CDRW_DVDRWGroup.TabIndex = 22;
			this.CDRW_DVDRWGroup.TabStop = false;
			this.CDRW_DVDRWGroup.Text = "CD-RW Specific Parameters";
			this.CDRW_DVDRWGroup.Visible = false;
			// 
			// BDREGroup
			// 
			this.BDREGroup.Controls.Add(this.UserDataAreaSize);
			this.BDREGroup.Controls.Add(this.radioButton3);
			this.BDREGroup.Controls.Add(this.radioButton2);
			this.BDREGroup.Controls.Add(this.radioButton1);
			this.BDREGroup.Controls.Add(this.label4);
			this.BDREGroup.Location = new System.Drawing.Point(13, 56);
			this.BDREGroup.Name = "BDREGroup";
			this.BDREGroup.Size = new System.Drawing.Size(491, 84);
			this.BDREGroup.TabIndex = 23;
			this.BDREGroup.TabStop = false;
			this.BDREGroup.Text = "BD-RE Specific Parameters";
			this.BDREGroup.Visible = false;
			// 
			// UserDataAreaSize
			// 
			this.UserDataAreaSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.UserDataAreaSize.FormattingEnabled = true;
			this.UserDataAreaSize.Location = new System.Drawing.Point(116, 14);
			this.UserDataAreaSize.Name = "UserDataAreaSize";
			this.UserDataAreaSize.Size = new System.Drawing.Size(172, 21);
			this.UserDataAreaSize.TabIndex = 5;
			// 
			// radioButton3
			// 
			this.radioButton3.AutoSize = true;
			this.radioButton3.Location = new System.Drawing.Point(294, 53);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(120, 17);
			this.radioButton3.TabIndex = 4;
			this.radioButton3.TabStop = true;
			this.radioButton3.Text = "Rescan For Defects";
			this.radioButton3.UseVisualStyleBackColor = true;
			this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
			// 
			// radioButton2
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(130, 53);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(158, 17);
			this.radioButton2.TabIndex = 3;
			this.radioButton2.TabStop = true;
			this.radioButton2.Text = "Maintain Existing Defect List";
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Location = new System.Drawing.Point(5, 53);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(119, 17);
			this.radioButton1.TabIndex = 2;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "Remove Defect List";
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(7, 20);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(103, 13);
			this.label4.TabIndex = 0;
			this.label4.Text = "User Data Area Size";
			// 
			// DeviceSelector
			// 
			this.DeviceSelector.IsImageIncluded = false;
			this.DeviceSelector.IsImageSelected = true;
			this.DeviceSelector.Location = new System.Drawing.Point(57, 22);
			this.DeviceSelector.Manager = null;
			this.DeviceSelector.Margin = new System.Windows.Forms.Padding(0);
			this.DeviceSelector.Name = "DeviceSelector";
			this.DeviceSelector.Size = new System.Drawing.Size(370, 21);
			this.DeviceSelector.TabIndex = 24;
			// 
			// DVDRamGroupBox
			// 
			this.DVDRamGroupBox.Controls.Add(this.CertifyMedia);
			this.DVDRamGroupBox.Location = new System.Drawing.Point(13, 56);
			this.DVDRamGroupBox.Name = "DVDRamGroupBox";
			this.DVDRamGroupBox.Size = new System.Drawing.Size(491, 84);
			this.DVDRamGroupBox.TabIndex = 6;
			this.DVDRamGroupBox.TabStop = false;
			this.DVDRamGroupBox.Text = "DVD Ram";
			this.DVDRamGroupBox.Visible = false;
			// 
			// CertifyMedia
			// 
			this.CertifyMedia.AutoSize = true;
			this.CertifyMedia.Location = new System.Drawing.Point(10, 17);
			this.CertifyMedia.Name = "CertifyMedia";
			this.CertifyMedia.Size = new System.Drawing.Size(87, 17);
			this.CertifyMedia.TabIndex = 0;
			this.CertifyMedia.Text = "Certify Media";
			this.CertifyMedia.UseVisualStyleBackColor = true;
			// 
			// EraseDiskForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(522, 511);
			this.Controls.Add(this.DVDRamGroupBox);
			this.Controls.Add(this.DeviceSelector);
			this.Controls.Add(this.BDREGroup);
			this.Controls.Add(this.CDRW_DVDRWGroup);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.DebugLevel);
			this.Controls.Add(this.Progress);
			this.Controls.Add(this.ShowDebugMessages);
			this.Controls.Add(this.LoggerWindow);
			this.Controls.Add(this.ElapsedTime);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.Erase);
			this.Controls.Add(this.label1);
			this.Name = "EraseDiskForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Erase Disk";
			this.CDRW_DVDRWGroup.ResumeLayout(false);
			this.CDRW_DVDRWGroup.PerformLayout();
			this.BDREGroup.ResumeLayout(false);
			this.BDREGroup.PerformLayout();
			this.DVDRamGroupBox.ResumeLayout(false);
			this.DVDRamGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
}
}
