using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace Valvidor.CopyDisk
{
	using Controls;
	using Scsi;
	using Burner;
	using Utils;
	using DiskImage;
	using Logging;

	public class CopyDiskForm :
		ValvidorBurnBaseForm
	{
		enum AskYesNoState
		{
			Yes,
			No,
			Waiting,
		}

		enum CopySteps
		{
			DiskToImage,
			ImageToDisk,
			DiskToDisk,
			Swap,
			RemoveImage,
			EjectDisk,
		}

		enum DiskSwapStatus
		{
			Waiting,
			Swapped,
			Canceled,
		}

		private IContainer components;
		private Label label1;
		private Label label2;
		private Button CopyButton;
		private TextProgressBar ProgressBar;
		private Label SourceDesc;
		private Label DestinationDesc;
		private LoggerWindow LoggerWindow;
		private string m_temp_dir;
		private StatusStrip StatusBar;
		private System.Windows.Forms.Timer m_timer;
		private ToolStripStatusLabel Elapsed;
		private DateTime m_start;
		private IList<CopySteps> m_copy_tasks;
		private string m_image_name;
		private string m_drive_name;
		private string m_second_drive_name;
		private Thread m_burner_thread;
		private DriveSelector SourceSelector;
		private DriveSelector DestinationSelector;
		AskYesNoState m_yes_no_state;
		DiskSwapStatus m_swapped_state;
		DeviceManager m_dev_mgr;
		DiskBurnOptions m_options;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem settingsToolStripMenuItem;
		private ToolStripMenuItem loggingToolStripMenuItem;
		private ToolStripMenuItem burnToolStripMenuItem;
		private ToolStripMenuItem temporaryDirectoryToolStripMenuItem;

		public CopyDiskForm()
		{
#if DEBUG
			MessageBox.Show(
				"Warning: this application is under development and "   +
				"current only works for CD media (audio or data).",
				"Warning!",
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning
				);
#endif
			InitializeComponent();

			LoggerWindow.SetupColumns();

			LoggerWindow.Sink = m_memorysink;

			m_logger.LogMessage(new UserMessage(
				UserMessage.Category.Information, 0,
				"Disk Copy Version " + GetVersion()));

			TellLogFile();

			ProgressBar.Font = GetProgressBarFont(ProgressBar.Font);

			m_dev_mgr = new DeviceManager(m_logger);

			m_dev_mgr.ScanForDevices();

			SourceSelector.Manager = m_dev_mgr;
			SourceSelector.SelectionChanged +=
				new EventHandler<EventArgs>(SourceSelector_SelectionChanged);
			SourceSelector.InitializeDeviceList(false, null);

			DestinationSelector.Manager = m_dev_mgr;
			DestinationSelector.SelectionChanged +=
				new EventHandler<EventArgs>(DestinationSelector_SelectionChanged);
			DestinationSelector.InitializeDeviceList(false, null);

			SourceSelector.SelectByDriveLetter(GetStartupString(
				"General:DefaultDeviceName", String.Empty));

			DestinationSelector.SelectByDriveLetter(GetStartupString(
				"CopyDisk:DestDrive", String.Empty));

			m_timer = new System.Windows.Forms.Timer();

			m_temp_dir = GetStartupString(
				"General:TemporaryDirectory",
				Path.GetTempPath());
		}

		#region Methods for animating ValvidorBurnBaseForm

		protected override void OnMediaArrived()
		{
			if (m_burner_thread != null)
			{
				return;
			}
			SourceSelector_SelectionChanged(this, EventArgs.Empty);
			DestinationSelector_SelectionChanged(this, EventArgs.Empty);
		}

		protected override void OnMediaRemoved()
		{
			if (m_burner_thread != null)
			{
				return;
			}
			SourceSelector_SelectionChanged(this, EventArgs.Empty);
			DestinationSelector_SelectionChanged(this, EventArgs.Empty);
		}

		private void SourceSelector_SelectionChanged(
			object sender,
			EventArgs args
			)
		{
			if (SourceSelector.IsImageSelected)
			{
				SourceDesc.Text = "Source Image File";
			}
			else if (SourceSelector.SelectedDevice != null)
			{
				Device device = new Device(m_logger);

				if (!device.Open(SourceSelector.SelectedDevice.DeviceName))
				{
					SourceDesc.Text = "Error opening drive";
				}
				else
				{
					Drive drive = new Drive(device);

					DiskOperationError error = drive.Initialize();

					if (error != null)
					{
						SourceDesc.Text = error.Message;
					}
					else
					{
						SourceDesc.Text = drive.StatusString;

						SetStartupString("General:DefaultDeviceName",
							SourceSelector.SelectedDevice.DeviceLetter);
					}

					drive.Dispose();
				}
			}
			else
			{
				SourceDesc.Text = "No Drive Selected";
			}
		}

		private void DestinationSelector_SelectionChanged(
			object sender,
			EventArgs args
			)
		{
			if (DestinationSelector.IsImageSelected)
			{
				DestinationDesc.Text = "Destination Image File";
				burnToolStripMenuItem.Enabled = false;
				m_options = null;
			}
			else if (DestinationSelector.SelectedDevice != null)
			{
				Device device = new Device(m_logger);

				if (!device.Open(DestinationSelector.SelectedDevice.DeviceName))
				{
					DestinationDesc.Text = "Error opening drive";
				}
				else
				{
					Drive drive = new Drive(device);

					DiskOperationError error = drive.Initialize();

					if (error != null)
					{
						DestinationDesc.Text = error.Message;
					}
					else
					{
						burnToolStripMenuItem.Enabled = true;

						DestinationDesc.Text = drive.StatusString;

						SetStartupString("CopyDisk:DestDrive",
							DestinationSelector.SelectedDevice.DeviceLetter);
					}

					m_options = drive.GetDefaultBurnOptions();

					drive.Dispose();
				}
			}
			else
			{
				DestinationDesc.Text = "No Drive Selected";
				burnToolStripMenuItem.Enabled = false;
			}
		}

		#endregion Methods for animating ValvidorBurnBaseForm

		#region Handlers for Event Controls

		private void CopyButton_Click(
			object sender,
			EventArgs e
			)
		{
			m_copy_tasks = null;

			if (SourceSelector.SelectedDevice == null)
			{
				MessageBox.Show(
					"No source disk has been selected. Cannot copy disk without a source!",
					"Error!",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
					);
				return;
			}

			m_drive_name = SourceSelector.SelectedDevice.DeviceName;

			if (DestinationSelector.SelectedDevice == null)
			{
				MessageBox.Show(
					"No destination disk has been selcted. Cannot copy disk without a destination!",
					"Error!",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
					);
				return;
			}

			m_second_drive_name = DestinationSelector.SelectedDevice.DeviceName;

			if (SourceSelector.IsImageSelected &&
				DestinationSelector.IsImageSelected
				)
			{
				MessageBox.Show(
					"The source and the destination are both images.  " +
					"This is not a valid selection",
					"Error!",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
					);
				return;
			}

			m_copy_tasks = new List<CopySteps>();
			DialogResult res;

			if (SourceSelector.IsImageSelected)
			{
				// image to disk

				OpenFileDialog imgsrc = new OpenFileDialog();

				imgsrc.Multiselect = false;
				imgsrc.Filter =
					"ValvidorBurn Image Files (*.bim)|*.bim|" +
					"ISO Image Files (*.iso)|*.iso|" +
					"All files (*.*)|*.*";
				imgsrc.RestoreDirectory = true;
				imgsrc.FilterIndex = 0;

				if (imgsrc.ShowDialog() == DialogResult.OK)
				{
					m_image_name = imgsrc.FileName;
					m_copy_tasks.Add(CopySteps.ImageToDisk);
					m_copy_tasks.Add(CopySteps.EjectDisk);
				}
				else
				{
					MessageBox.Show(
						"Disk Copy Canceled",
						"Canceled",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information
						);
				}
			}
			else if (DestinationSelector.IsImageSelected)
			{
				// disk to image

				SaveFileDialog imgdest = new SaveFileDialog();

				imgdest.Filter =
					"ValvidorBurn Image Files (*.bim)|*.bim|" +
					"ISO Image Files (*.iso)|*.iso|" +
					"All files (*.*)|*.*";
				imgdest.RestoreDirectory = true;
				imgdest.AddExtension = true;
				imgdest.CheckPathExists = true;
				imgdest.DefaultExt = "iso";
				imgdest.FilterIndex = 0;

				res = imgdest.ShowDialog();

				if (res == DialogResult.OK)
				{
					m_image_name = imgdest.FileName;
					m_copy_tasks.Add(CopySteps.DiskToImage);
				}
				else
				{
					MessageBox.Show(
						"Disk Copy Canceled",
						"Canceled",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information
						);
				}
			}
			else if (SourceSelector.SelectedDevice.DeviceName ==
				DestinationSelector.SelectedDevice.DeviceName)
			{
				m_image_name = FindTempImageName();
				m_copy_tasks.Add(CopySteps.DiskToImage);
				m_copy_tasks.Add(CopySteps.EjectDisk);
				m_copy_tasks.Add(CopySteps.Swap);
				m_copy_tasks.Add(CopySteps.ImageToDisk);
				m_copy_tasks.Add(CopySteps.RemoveImage);
				m_copy_tasks.Add(CopySteps.EjectDisk);
			}
			else
			{
				// disk to disk

				res = MessageBox.Show(
						"Copying directly from one disk to another can " +
						"be error prone.  Can I use an intermediate image file?",
						"Question",
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Question);

				if (res == DialogResult.Yes)
				{
					m_image_name = FindTempImageName();
					m_copy_tasks.Add(CopySteps.DiskToImage);
					m_copy_tasks.Add(CopySteps.ImageToDisk);
					m_copy_tasks.Add(CopySteps.RemoveImage);
					m_copy_tasks.Add(CopySteps.EjectDisk);
				}
				else if (res == DialogResult.No)
				{
					m_copy_tasks.Add(CopySteps.DiskToDisk);
					m_copy_tasks.Add(CopySteps.EjectDisk);
				}
				else
				{
					MessageBox.Show(
						"Disk Copy Canceled",
						"Canceled",
						MessageBoxButtons.OK,
						MessageBoxIcon.Information
						);
				}
			}

			if (m_copy_tasks.Count > 0)
			{
				CopyButton.Enabled = false;

				RunTasks();
			}
		}

		private delegate void DoneDelegate(DiskOperationError status);

		private void Done(DiskOperationError status)
		{
			m_timer.Stop();

			m_burner_thread = null;

			// The media events of the copy's own ejects came while it ran and were ignored.
			OnMediaArrived();

			CopyButton.Enabled = true;

			String msg = "";
			String title = "Error!";
			MessageBoxIcon icon = MessageBoxIcon.Error;

			if (status == null)
			{
				msg = "The copy operation completed sucessfully\r\n";
				title = "Operation Complete";
				icon = MessageBoxIcon.Information;
			}
			else
			{
				msg = "The copy operation failed - " + status.Message;
			}

			MessageBox.Show(msg, title, MessageBoxButtons.OK, icon);
		}

		private void RunTasksProc()
		{
			DiskOperationError error;
			foreach (CopySteps task in m_copy_tasks)
			{
				error = null;

				switch (task)
				{
					case CopySteps.DiskToDisk:
						error = CopyDiskToDisk(m_drive_name, m_second_drive_name);
						break;

					case CopySteps.DiskToImage:
						error = CopyDiskToImage(m_drive_name, m_image_name);
						break;

					case CopySteps.ImageToDisk:
						error = CopyImageToDisk(m_image_name, m_second_drive_name);
						break;

					case CopySteps.Swap:
						error = PromptUserToSwapDisks(m_drive_name);
						break;

					case CopySteps.RemoveImage:
						File.Delete(m_image_name);
						break;

					case CopySteps.EjectDisk:
						error = EjectDisk(m_second_drive_name);
						break;
				}

				if (error != null)
				{
					this.Invoke(new DoneDelegate(Done), error);
					return;
				}
			}

			this.Invoke(new DoneDelegate(Done), (DiskOperationError)null);
		}

		#endregion Handlers for Event Controls

		#region Misc Handlers

		private void DisplayDiskSwapPrompt(string diskname)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new PromptDiskSwapDelegate(
					DisplayDiskSwapPrompt), diskname);
				return;
			}

			String msg =
				"Please load the blank disk to be burned in the " +
				"drive '" + diskname + "'.";

			DialogResult res = MessageBox.Show(msg, "Load Disk",
				MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

			if (res == DialogResult.Cancel)
			{
				m_swapped_state = DiskSwapStatus.Canceled;
				return;
			}

			m_swapped_state = DiskSwapStatus.Swapped;
		}

		private delegate void PromptDiskSwapDelegate(string drive);

		private DiskOperationError PromptUserToSwapDisks(string diskname)
		{
			m_swapped_state = DiskSwapStatus.Waiting;

			DisplayDiskSwapPrompt(diskname);

			while (m_swapped_state == DiskSwapStatus.Waiting)
			{
				Thread.Sleep(100);
			}

			if (m_swapped_state == DiskSwapStatus.Canceled)
			{
				return new BurnerError("Disk copy canceled by the user");
			}

			return null;
		}

		private DiskOperationError EjectDisk(string diskdest)
		{
			Device device = new Device(m_logger);

			if (!device.Open(diskdest))
			{
				return new DeviceIoctlError(
					"CreateFile", device.LastError);
			}

			Device.CommandStatus status = device.StartStopUnit(true,
				 Device.PowerControl.Active, Device.StartState.Eject);

			DiskOperationError err = Drive.CreateErrorObject(status, device);

			device.Dispose();

			return err;
		}

		#endregion Misc Handlers

		#region Copy Workers

		private DiskOperationError CopyDiskToImage(
			string disksrc,
			string imagedest
			)
		{
			DiskOperationError err;

			Device device = new Device(m_logger);

			if (!device.Open(disksrc))
			{
				return new DeviceIoctlError(
					"CreateFile", device.LastError);
			}

			Drive disk = new Drive(device);

			err = disk.Initialize();

			if (err != null)
			{
				disk.Dispose();
				return err;
			}

			OsFileWriter filedest = new OsFileWriter();

			if (!filedest.Open(imagedest, OsFileWriter.OpenType.CreateNew))
			{
				disk.Dispose();
				return new DeviceIoctlError(
					"Open", (uint)filedest.LastError);
			}

			err = CopyDiskToImage(disk, filedest);

			filedest.Close();

			disk.Dispose();

			return err;
		}

		private DiskOperationError CopyImageToDisk(
			string imagesrc,
			string diskdest
			)
		{
			DiskOperationError err;

			Device device = new Device(m_logger);

			if (!device.Open(diskdest))
			{
				return new DeviceIoctlError(
					"CreateFile", device.LastError);
			}

			Drive disk = new Drive(device);

			err = disk.Initialize();

			if (err != null)
			{
				disk.Dispose();
				return err;
			}

			OsFileReader filesrc = new OsFileReader();

			if (!filesrc.Open(imagesrc))
			{
				disk.Dispose();
				return new DeviceIoctlError(
					"Open", (uint)filesrc.LastError);
			}

			err = CopyImageToDisk(filesrc, disk);

			filesrc.Close();

			disk.Dispose();

			return err;
		}

		private DiskOperationError CopyDiskToDisk(
			string src,
			string dest
			)
		{
			DiskOperationError err;

			Device devicesrc = new Device(m_logger);

			if (!devicesrc.Open(src))
			{
				return new DeviceIoctlError(
					"CreateFile", devicesrc.LastError);
			}

			Drive disksrc = new Drive(devicesrc);

			err = disksrc.Initialize();

			if (err != null)
			{
				disksrc.Dispose();
				return err;
			}

			Device devicedest = new Device(m_logger);

			if (!devicedest.Open(dest))
			{
				disksrc.Dispose();

				return new DeviceIoctlError(
					"CreateFile", devicedest.LastError);
			}

			Drive diskdest = new Drive(devicedest);

			err = diskdest.Initialize();

			if (err != null)
			{
				devicedest.Dispose();
				disksrc.Dispose();
				return err;
			}

			err = CopyDiskToDisk(disksrc, diskdest);

			disksrc.Dispose();

			diskdest.Dispose();

			return err;
		}

		private DiskOperationError CopyDiskToDisk(
			Drive src,
			Drive dest
			)
		{
			DiskOperationError err = CheckErase(dest);

			if (err != null)
			{
				return err;
			}

			DiskContents disk = new DriveDiskContents(m_logger, src);

			disk.ProgressChanged +=
				new ProgressChangedEventHandler(BurnProgressChanged);

			err = disk.BurnDisk(dest, m_options);

			disk.ProgressChanged -=
				new ProgressChangedEventHandler(BurnProgressChanged);

			return err;
		}

		private DiskOperationError CopyDiskToImage(
			Drive src,
			OsFileWriter dest
			)
		{
			DiskContents disk = new DriveDiskContents(m_logger, src);

			disk.ProgressChanged +=
				new ProgressChangedEventHandler(BurnProgressChanged);

			DiskOperationError err = disk.WriteFile(dest);

			disk.ProgressChanged -=
				new ProgressChangedEventHandler(BurnProgressChanged);

			return err;
		}

		private DiskOperationError CopyImageToDisk(
			OsFileReader src,
			Drive dest
			)
		{
			DiskOperationError err = CheckErase(dest);

			if (err != null)
			{
				return err;
			}

			DiskContents disk = new FileDiskContents(m_logger, src);

			disk.ProgressChanged +=
				new ProgressChangedEventHandler(BurnProgressChanged);

			err = disk.BurnDisk(dest, m_options);

			disk.ProgressChanged -=
				new ProgressChangedEventHandler(BurnProgressChanged);

			return err;
		}

		#endregion Copy Workers

		#region User Prompting Handlers

		private DiskOperationError CheckErase(Drive drv)
		{
			DiskInformation info = new DiskInformation();

			if (drv.CurrentProfile == Drive.SupportedProfiles.DVDReWritable ||
				drv.CurrentProfile == Drive.SupportedProfiles.DvdMinus_RW_sequential)
			{
				return null;
			}

			Device.CommandStatus status = drv.Device.ReadDiskInformation(out info);

			if (status != Device.CommandStatus.Success)
			{
				return Drive.CreateErrorObject(status, drv.Device);
			}

			if (info.DiskStatus == DiskInformation.DiskStatusType.Empty)
			{
				return null;
			}

			DiskOperationError res = null;

			if (drv.IsEraseSupported)
			{
				if (AskYesNo("The destination disk is not blank, is it ok to erase this disk?") == AskYesNoState.No)
				{
					res = new BurnerError(
						"Cannot copy to destination disk, it is not empty"
						);
				}
				else
				{
					drv.ProgressChanged +=
						new ProgressChangedEventHandler(BurnProgressChanged);

					res = drv.Erase(Drive.EraseType.Full);

					drv.ProgressChanged -=
						new ProgressChangedEventHandler(BurnProgressChanged);
				}
			}
			else
			{
				res = new BurnerError(
					"Cannot copy to destination disk, it is not blank and not erasable"
					);
			}

			return res;
		}

		private delegate AskYesNoState AskYesNoDelegate(string msg);

		private AskYesNoState AskYesNo(string msg)
		{
			AskYesNoState res = AskYesNoState.Waiting;

			if (InvokeRequired)
			{
				m_yes_no_state = AskYesNoState.Waiting;
				this.Invoke(new AskYesNoDelegate(AskYesNo), msg);

				while (m_yes_no_state == AskYesNoState.Waiting)
				{
					Thread.Sleep(250);
				}

				res = m_yes_no_state;
			}
			else
			{
				DialogResult ret = MessageBox.Show(msg, "Question",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question);

				if (ret == DialogResult.Yes)
				{
					m_yes_no_state = AskYesNoState.Yes;
				}
				else
				{
					m_yes_no_state = AskYesNoState.No;
				}
			}

			return res;
		}

		#endregion User Prompting Handlers

		#region Drive Event Handlers

		private delegate void ProgressHandlerDelegate(
			object sender, ProgressChangedEventArgs args);

		private void BurnProgressChanged(
			object sender,
			ProgressChangedEventArgs args
			)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(
					new ProgressHandlerDelegate(BurnProgressChanged),
					new object[] { sender, args });
				return;
			}

			ProgressBar.Value = args.ProgressPercentage;

			if (args.UserState is ProgressText)
			{
				ProgressText pt = (ProgressText)args.UserState;
				ProgressBar.Text = pt.LongName;
				this.TopLevelControl.Text = pt.ShortName + " ( " +
					args.ProgressPercentage.ToString() + "% )";
			}
			else if (args.UserState is String)
			{
				ProgressBar.Text = (String)args.UserState;
			}
		}

		#endregion Drive Event Handlers

		#region Timer Handlers

		private delegate void TimerTickDelegate();

		private void TimerTickHandler(
			object sender,
			EventArgs args
			)
		{
			TimerHandler();
		}

		private void TimerHandler()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new TimerTickDelegate(TimerHandler));
				return;
			}

			TimeSpan elapsed = DateTime.Now - m_start;
			Elapsed.Text = "Elapsed Time: " + (int)elapsed.TotalMinutes + ":" + elapsed.Seconds.ToString("D2");
		}

		private void RunTasks()
		{
			m_burner_thread = new Thread(new ThreadStart(RunTasksProc));
			m_burner_thread.Start();

			m_start = DateTime.Now;
			m_timer.Interval = 1000;
			m_timer.Tick += new EventHandler(TimerTickHandler);
			m_timer.Tag = this;
			m_timer.Start();
		}

		private String FindTempImageName()
		{
			String tmpname;

			if (m_temp_dir == Path.GetTempPath())
			{
				// Using the Standard Windows Temp, just get a temp name
				// like normal.
				tmpname = Path.GetTempFileName();
			}
			else
			{
				bool usebase = true;
				String fname = "AAAAAAAA.AAA";
				tmpname = m_temp_dir;

				while (usebase)
				{
					String path = Path.Combine(m_temp_dir, fname);

					if (!File.Exists(path))
					{
						tmpname = path;
						break;
					}

					// increment to new mid-level temporary name

					if (fname == "ZZZZZZZZ.ZZZ")
					{
						// we've cycled, return empty name.
						return String.Empty;
					}

					// starting at the end, find the first character that will
					// not overflow and increment it.

					for (int i = fname.Length - 1; i >= 0; i--)
					{
						if (fname[i] != 'Z')
						{
							char c = (char)(fname[i] + 1);

							if (i == fname.Length - 1)
							{
								// last character in file name
								fname = fname.Substring(0, i) + c;
								break;
							}
							else if (i == 0)
							{
								fname = c + fname.Substring(1);
								break;
							}
							else
							{
								fname =
									fname.Substring(0, i) +
									c +
									fname.Substring(i + 1);
								break;
							}
						}
					}
				}
			}

			return tmpname;
		}

		#endregion Timer Handlers

		#region Menu Event Handlers

		private void exitToolStripMenuItem_Click(
			object sender,
			EventArgs e
			)
		{
			if (m_burner_thread == null)
			{
				Close();
			}
		}

		private void loggingToolStripMenuItem_Click(
			object sender,
			EventArgs e
			)
		{
			LoggingOptionsForm optform = new LoggingOptionsForm();

			optform.MyLogger = m_logger;

			if (optform.ShowDialog() == DialogResult.OK)
			{
				SaveLoggerSettings();
			}
		}

		private void burnToolStripMenuItem_Click(
			object sender,
			EventArgs e
			)
		{
			Device device = new Device(m_logger);

			if (!device.Open(DestinationSelector.SelectedDevice.DeviceName))
			{
				MessageBox.Show(
					"Cannot open selected destination device.",
					"Error!",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				return;
			}

			Drive drv = new Drive(device);

			DiskOperationError error = drv.Initialize();

			if (error != null)
			{
				drv.Dispose();
				String msg = "Cannot open selected destination device - " +
					error.Message;
				MessageBox.Show(msg, "Error!",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			m_options = drv.GetBurnOptions(m_options);

			if (m_options == null)
			{
				m_options = drv.GetDefaultBurnOptions();
			}

			drv.Dispose();
		}

		private void temporaryDirectoryToolStripMenuItem_Click(
			object sender, EventArgs e)
		{
			TemporaryDirectoryForm dirform = new TemporaryDirectoryForm(m_temp_dir);

			if (dirform.ShowDialog() == DialogResult.OK)
			{
				m_temp_dir = dirform.TempDir;
				SetStartupString("General:TemporaryDirectory", m_temp_dir);
			}
		}

		#endregion Menu Event Handlers

		#region Windows Forms Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.CopyButton = new System.Windows.Forms.Button();
			this.ProgressBar = new Valvidor.Controls.TextProgressBar();
			this.SourceDesc = new System.Windows.Forms.Label();
			this.DestinationDesc = new System.Windows.Forms.Label();
			this.LoggerWindow = new Valvidor.Controls.LoggerWindow();
			this.StatusBar = new System.Windows.Forms.StatusStrip();
			this.Elapsed = new System.Windows.Forms.ToolStripStatusLabel();
			this.SourceSelector = new Valvidor.Controls.DriveSelector();
			this.DestinationSelector = new Valvidor.Controls.DriveSelector();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.loggingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.temporaryDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.burnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.StatusBar.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(28, 35);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Source:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 62);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(63, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Destination:";
			// 
			// CopyButton
			// 
			this.CopyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.CopyButton.Location = new System.Drawing.Point(631, 30);
			this.CopyButton.Name = "CopyButton";
			this.CopyButton.Size = new System.Drawing.Size(75, 23);
			this.CopyButton.TabIndex = 4;
			this.CopyButton.Text = "Copy";
			this.CopyButton.UseVisualStyleBackColor = true;
			this.CopyButton.Click += new System.EventHandler(this.CopyButton_Click);
			// 
			// ProgressBar
			// 
			this.ProgressBar.AddPercent = true;
			this.ProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.ProgressBar.BackColor = System.Drawing.Color.White;
			this.ProgressBar.BarInnerColorDark = System.Drawing.Color.Purple;
			this.ProgressBar.BarInnerColorLight = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.ProgressBar.BarOutlineColor = System.Drawing.Color.Black;
			this.ProgressBar.ColorText = System.Drawing.Color.Black;
			this.ProgressBar.DrawMode = Valvidor.Controls.TextProgressBar.DrawingMode.Gradient;
			this.ProgressBar.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ProgressBar.Location = new System.Drawing.Point(12, 83);
			this.ProgressBar.Maximum = ((long)(100));
			this.ProgressBar.Minimum = ((long)(0));
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.PaintMode = Valvidor.Controls.TextProgressBar.PaintingMode.Solid;
			this.ProgressBar.Size = new System.Drawing.Size(694, 28);
			this.ProgressBar.StripeSpacing = 3;
			this.ProgressBar.StripeWidth = 6;
			this.ProgressBar.TabIndex = 5;
			this.ProgressBar.Text = "Copy Disk";
			this.ProgressBar.Value = ((long)(0));
			// 
			// SourceDesc
			// 
			this.SourceDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.SourceDesc.Location = new System.Drawing.Point(393, 35);
			this.SourceDesc.Name = "SourceDesc";
			this.SourceDesc.Size = new System.Drawing.Size(226, 18);
			this.SourceDesc.TabIndex = 6;
			this.SourceDesc.Text = "Source Disk Type";
			// 
			// DestinationDesc
			// 
			this.DestinationDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.DestinationDesc.Location = new System.Drawing.Point(393, 62);
			this.DestinationDesc.Name = "DestinationDesc";
			this.DestinationDesc.Size = new System.Drawing.Size(226, 18);
			this.DestinationDesc.TabIndex = 7;
			this.DestinationDesc.Text = "Destination Disk Type";
			// 
			// LoggerWindow
			// 
			this.LoggerWindow.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.LoggerWindow.FullRowSelect = true;
			this.LoggerWindow.Location = new System.Drawing.Point(12, 117);
			this.LoggerWindow.MaximumLineCount = 2147483647;
			this.LoggerWindow.Name = "LoggerWindow";
			this.LoggerWindow.Sink = null;
			this.LoggerWindow.Size = new System.Drawing.Size(694, 439);
			this.LoggerWindow.TabIndex = 8;
			this.LoggerWindow.UseCompatibleStateImageBehavior = false;
			// 
			// StatusBar
			// 
			this.StatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Elapsed});
			this.StatusBar.Location = new System.Drawing.Point(0, 559);
			this.StatusBar.Name = "StatusBar";
			this.StatusBar.Size = new System.Drawing.Size(718, 22);
			this.StatusBar.TabIndex = 10;
			this.StatusBar.Text = "statusStrip1";
			// 
			// Elapsed
			// 
			this.Elapsed.AutoSize = false;
			this.Elapsed.Name = "Elapsed";
			this.Elapsed.Size = new System.Drawing.Size(180, 17);
			this.Elapsed.Text = "Elapsed Time:";
			this.Elapsed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// SourceSelector
			// 
			this.SourceSelector.IsImageIncluded = true;
			this.SourceSelector.IsImageSelected = true;
			this.SourceSelector.Location = new System.Drawing.Point(78, 27);
			this.SourceSelector.Manager = null;
			this.SourceSelector.Margin = new System.Windows.Forms.Padding(0);
			this.SourceSelector.Name = "SourceSelector";
			this.SourceSelector.Size = new System.Drawing.Size(312, 26);
			this.SourceSelector.TabIndex = 11;
			// 
			// DestinationSelector
			// 
			this.DestinationSelector.IsImageIncluded = true;
			this.DestinationSelector.IsImageSelected = true;
			this.DestinationSelector.Location = new System.Drawing.Point(78, 53);
			this.DestinationSelector.Manager = null;
			this.DestinationSelector.Margin = new System.Windows.Forms.Padding(0);
			this.DestinationSelector.Name = "DestinationSelector";
			this.DestinationSelector.Size = new System.Drawing.Size(312, 27);
			this.DestinationSelector.TabIndex = 12;
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.settingsToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(718, 24);
			this.menuStrip1.TabIndex = 13;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(92, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// settingsToolStripMenuItem
			// 
			this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loggingToolStripMenuItem,
            this.temporaryDirectoryToolStripMenuItem,
            this.burnToolStripMenuItem});
			this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
			this.settingsToolStripMenuItem.Text = "Settings";
			// 
			// loggingToolStripMenuItem
			// 
			this.loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";
			this.loggingToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.loggingToolStripMenuItem.Text = "Log Window ...";
			this.loggingToolStripMenuItem.Click += new System.EventHandler(this.loggingToolStripMenuItem_Click);
			// 
			// temporaryDirectoryToolStripMenuItem
			// 
			this.temporaryDirectoryToolStripMenuItem.Name = "temporaryDirectoryToolStripMenuItem";
			this.temporaryDirectoryToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.temporaryDirectoryToolStripMenuItem.Text = "Temporary Directory ...";
			this.temporaryDirectoryToolStripMenuItem.Click += new System.EventHandler(this.temporaryDirectoryToolStripMenuItem_Click);
			// 
			// burnToolStripMenuItem
			// 
			this.burnToolStripMenuItem.Name = "burnToolStripMenuItem";
			this.burnToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.burnToolStripMenuItem.Text = "Burn ...";
			this.burnToolStripMenuItem.Click += new System.EventHandler(this.burnToolStripMenuItem_Click);
			// 
			// CopyDiskForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(718, 581);
			this.Controls.Add(this.DestinationSelector);
			this.Controls.Add(this.SourceSelector);
			this.Controls.Add(this.StatusBar);
			this.Controls.Add(this.menuStrip1);
			this.Controls.Add(this.LoggerWindow);
			this.Controls.Add(this.DestinationDesc);
			this.Controls.Add(this.SourceDesc);
			this.Controls.Add(this.ProgressBar);
			this.Controls.Add(this.CopyButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "CopyDiskForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Copy Disk";
			this.StatusBar.ResumeLayout(false);
			this.StatusBar.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Windows Forms Methods
	}
}
