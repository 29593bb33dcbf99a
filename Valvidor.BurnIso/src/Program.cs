/*
 * A Windows Forms program that burns one disk image file to an optical disc in the drive the user
 * picks. Main hands an optional path to the form, and the form keeps m_device, m_drive and
 * m_options in step with the drive selector and with media insert and remove events. The record
 * button checks the file and drive and may offer to erase rewritable media. It then starts a
 * worker thread that erases, checks the size and burns, while progress events and a one-second
 * timer update the window through Invoke. The worker ends by invoking Done on the GUI thread, and
 * while m_burner_thread is set the media callbacks leave the drive objects alone.
 */
namespace Valvidor.BurnIso
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Drawing;
  using System.IO;
  using System.Threading;

  using Valvidor;
  using Valvidor.Logging;
  using Valvidor.Scsi;
  using Valvidor.Burner;
  using Valvidor.Controls;
  using Valvidor.DiskImage;

  internal static class Program
  {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      // These must run before any window is created, which is why they come ahead of the form's
      // construction.
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      /////////////////////////////////////////////////////////////////////////
      // Check for an argument.  This is presumed to be the name of an ISO file,
      // it will be the only thing selected in the gui for burning.
      //

      string f = string.Empty;

      // Only the first argument is used and any others are ignored; with none, f stays empty and
      // the form starts with no file chosen.
      if (args.GetLength(0) > 0)
      {
        f = args[0];
      }

      Application.Run(new BurnIsoForm(f));
    }
  }

  /// <summary>
  /// The form owns the open SCSI device and the Drive built on it, and releases and reopens them
  /// whenever the selection or the media changes.
  /// </summary>
  public class BurnIsoForm : ValvidorBurnBaseForm
  {
    private IContainer components;
    private Valvidor.Controls.DriveSelector DeviceSelector;
    private Label CDDriveLabel;
    private Label IsoFileLabel;
    private TextBox IsoFileName;
    private Button Record;
    private Button BrowseForFile;
    private Valvidor.Controls.LoggerWindow LoggerWindow;
    private Valvidor.Controls.TextProgressBar ProgressControl;
    private Label Status;
    private ToolTip toolTip1;
    private MenuStrip menuStrip1;
    private ToolStripMenuItem fileToolStripMenuItem;
    private ToolStripMenuItem selectIsoImageMenuItem;
    private ToolStripMenuItem exitToolStripMenuItem1;
    private ToolStripMenuItem settingsToolStripMenuItem;
    private ToolStripMenuItem logWindowToolStripMenuItem;
    private ToolStripMenuItem driveToolStripMenuItem;
    private ToolStripStatusLabel ElapsedTime;
    private ToolStripStatusLabel BufferLabel;
    private ToolStripProgressBar BufferLevel;
    /// <summary>
    /// Built from m_device at the moment it opens, so m_drive is non-null only while m_device is
    /// the open device it wraps.
    /// </summary>
    private Valvidor.Burner.Drive m_drive;
    private Valvidor.Scsi.Device m_device;
    /// <summary>
    /// Non-null from Record_Click until Done; the media callbacks test it to avoid touching the
    /// drive while the worker uses it.
    /// </summary>
    private Thread m_burner_thread;
    /// <summary>
    /// Copied from the text box when recording starts, so the worker thread never reads the
    /// control.
    /// </summary>
    private String m_isofile;
    private System.Windows.Forms.Timer m_timer;
    /// <summary>
    /// Time the burn started, used by the timer tick to show elapsed time.
    /// </summary>
    private DateTime m_start;
    private StatusStrip statusStrip1;
    private Label label1;
    private Valvidor.Scsi.DeviceManager m_device_mgr;
    /// <summary>
    /// Options passed to BurnDisk; reset to the drive defaults on each successful initialization
    /// and cleared when no drive is selected.
    /// </summary>
    private Valvidor.Burner.DiskBurnOptions m_options;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Controls take their text and layout from the resource file while layout is suspended. Only
    /// the two buttons and four menu items get handlers here; the selector's events are attached in
    /// the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BurnIsoForm));
      this.CDDriveLabel = new System.Windows.Forms.Label();
      this.IsoFileLabel = new System.Windows.Forms.Label();
      this.IsoFileName = new System.Windows.Forms.TextBox();
      this.Record = new System.Windows.Forms.Button();
      this.BrowseForFile = new System.Windows.Forms.Button();
      this.LoggerWindow = new Valvidor.Controls.LoggerWindow();
      this.ProgressControl = new Valvidor.Controls.TextProgressBar();
      this.Status = new System.Windows.Forms.Label();
      this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
      this.menuStrip1 = new System.Windows.Forms.MenuStrip();
      this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.selectIsoImageMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
      this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.logWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.driveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.DeviceSelector = new Valvidor.Controls.DriveSelector();
      this.ElapsedTime = new System.Windows.Forms.ToolStripStatusLabel();
      this.BufferLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.BufferLevel = new System.Windows.Forms.ToolStripProgressBar();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.label1 = new System.Windows.Forms.Label();
      this.menuStrip1.SuspendLayout();
      this.statusStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // CDDriveLabel
      // 
      resources.ApplyResources(this.CDDriveLabel, "CDDriveLabel");
      this.CDDriveLabel.Name = "CDDriveLabel";
      // 
      // IsoFileLabel
      // 
      resources.ApplyResources(this.IsoFileLabel, "IsoFileLabel");
      this.IsoFileLabel.Name = "IsoFileLabel";
      // 
      // IsoFileName
      // 
      resources.ApplyResources(this.IsoFileName, "IsoFileName");
      this.IsoFileName.Name = "IsoFileName";
      // 
      // Record
      // 
      resources.ApplyResources(this.Record, "Record");
      this.Record.Name = "Record";
      this.Record.UseVisualStyleBackColor = true;
      this.Record.Click += new System.EventHandler(this.Record_Click);
      // 
      // BrowseForFile
      // 
      resources.ApplyResources(this.BrowseForFile, "BrowseForFile");
      this.BrowseForFile.Name = "BrowseForFile";
      this.BrowseForFile.UseVisualStyleBackColor = true;
      this.BrowseForFile.Click += new System.EventHandler(this.BrowseForFile_Click);
      // 
      // LoggerWindow
      // 
      resources.ApplyResources(this.LoggerWindow, "LoggerWindow");
      this.LoggerWindow.FullRowSelect = true;
      this.LoggerWindow.MaximumLineCount = 2147483647;
      this.LoggerWindow.Name = "LoggerWindow";
      this.LoggerWindow.Sink = null;
      this.LoggerWindow.UseCompatibleStateImageBehavior = false;
      this.LoggerWindow.View = System.Windows.Forms.View.Details;
      // 
      // ProgressControl
      // 
      this.ProgressControl.AddPercent = true;
      resources.ApplyResources(this.ProgressControl, "ProgressControl");
      this.ProgressControl.BackColor = System.Drawing.Color.White;
      this.ProgressControl.BarInnerColorDark = System.Drawing.Color.Purple;
      this.ProgressControl.BarInnerColorLight = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
      this.ProgressControl.BarOutlineColor = System.Drawing.Color.Black;
      this.ProgressControl.ColorText = System.Drawing.Color.Black;
      this.ProgressControl.DrawMode = Valvidor.Controls.TextProgressBar.DrawingMode.SoftGradient;
      this.ProgressControl.Maximum = ((long)(100));
      this.ProgressControl.Minimum = ((long)(0));
      this.ProgressControl.Name = "ProgressControl";
      this.ProgressControl.PaintMode = Valvidor.Controls.TextProgressBar.PaintingMode.Solid;
      this.ProgressControl.StripeSpacing = 3;
      this.ProgressControl.StripeWidth = 6;
      this.ProgressControl.Value = ((long)(0));
      // 
      // Status
      // 
      resources.ApplyResources(this.Status, "Status");
      this.Status.Name = "Status";
      // 
      // menuStrip1
      // 
      this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.settingsToolStripMenuItem});
      resources.ApplyResources(this.menuStrip1, "menuStrip1");
      this.menuStrip1.Name = "menuStrip1";
      // 
      // fileToolStripMenuItem
      // 
      this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectIsoImageMenuItem,
            this.exitToolStripMenuItem1});
      this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
      // 
      // selectIsoImageMenuItem
      // 
      this.selectIsoImageMenuItem.Name = "selectIsoImageMenuItem";
      resources.ApplyResources(this.selectIsoImageMenuItem, "selectIsoImageMenuItem");
      this.selectIsoImageMenuItem.Click += new System.EventHandler(this.selectIsoImageMenuItem_Click);
      // 
      // exitToolStripMenuItem1
      // 
      this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
      resources.ApplyResources(this.exitToolStripMenuItem1, "exitToolStripMenuItem1");
      this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
      // 
      // settingsToolStripMenuItem
      // 
      this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.logWindowToolStripMenuItem,
            this.driveToolStripMenuItem});
      this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
      resources.ApplyResources(this.settingsToolStripMenuItem, "settingsToolStripMenuItem");
      // 
      // logWindowToolStripMenuItem
      // 
      this.logWindowToolStripMenuItem.Name = "logWindowToolStripMenuItem";
      resources.ApplyResources(this.logWindowToolStripMenuItem, "logWindowToolStripMenuItem");
      this.logWindowToolStripMenuItem.Click += new System.EventHandler(this.logWindowToolStripMenuItem_Click);
      // 
      // driveToolStripMenuItem
      // 
      this.driveToolStripMenuItem.Name = "driveToolStripMenuItem";
      resources.ApplyResources(this.driveToolStripMenuItem, "driveToolStripMenuItem");
      this.driveToolStripMenuItem.Click += new System.EventHandler(this.driveToolStripMenuItem_Click);
      // 
      // DeviceSelector
      // 
      this.DeviceSelector.IsImageIncluded = false;
      this.DeviceSelector.IsImageSelected = true;
      resources.ApplyResources(this.DeviceSelector, "DeviceSelector");
      this.DeviceSelector.Manager = null;
      this.DeviceSelector.Name = "DeviceSelector";
      // 
      // ElapsedTime
      // 
      resources.ApplyResources(this.ElapsedTime, "ElapsedTime");
      this.ElapsedTime.Name = "ElapsedTime";
      // 
      // BufferLabel
      // 
      resources.ApplyResources(this.BufferLabel, "BufferLabel");
      this.BufferLabel.Name = "BufferLabel";
      // 
      // BufferLevel
      // 
      this.BufferLevel.Name = "BufferLevel";
      resources.ApplyResources(this.BufferLevel, "BufferLevel");
      this.BufferLevel.Step = 1;
      this.BufferLevel.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ElapsedTime,
            this.BufferLabel,
            this.BufferLevel});
      resources.ApplyResources(this.statusStrip1, "statusStrip1");
      this.statusStrip1.Name = "statusStrip1";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // $this
      //
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.DeviceSelector);
      this.Controls.Add(this.statusStrip1);
      this.Controls.Add(this.menuStrip1);
      this.Controls.Add(this.Status);
      this.Controls.Add(this.ProgressControl);
      this.Controls.Add(this.LoggerWindow);
      this.Controls.Add(this.BrowseForFile);
      this.Controls.Add(this.Record);
      this.Controls.Add(this.IsoFileName);
      this.Controls.Add(this.IsoFileLabel);
      this.Controls.Add(this.CDDriveLabel);
      this.MainMenuStrip = this.menuStrip1;
      this.Name = "BurnIsoForm";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.menuStrip1.ResumeLayout(false);
      this.menuStrip1.PerformLayout();
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /////////////////////////////////////////////////////////////////////////
    // public BurnIsoForm - Constructor
    //

    public BurnIsoForm(String initial)
    {
      // Perform Platform Initialization

      InitializeComponent();

      // Perform Logger Initialization

      LoggerWindow.SetupColumns();
      // Points the log view at the memory sink inherited from the base form, so logged messages
      // appear in the window.
      LoggerWindow.Sink = m_memorysink;

      // Perform Device Discovery

      m_device_mgr = new DeviceManager(m_logger);
      // Scanning comes before the selector receives the manager at InitializeDeviceList, so the
      // list it builds has the found devices.
      m_device_mgr.ScanForDevices();

      // Post-Discovery Initialization

      m_logger.LogMessage(new UserMessage(UserMessage.Category.Status, 0, "ISO Burner Version " + base.GetVersion()));
      TellLogFile();

      // Device Selector

      DeviceSelector.Manager = m_device_mgr;
      // The handlers are attached before InitializeDeviceList and SelectByDriveLetter, so a
      // selection made by those calls can reach InitializeToSelection.
      DeviceSelector.SelectionChanged += new EventHandler<EventArgs>(DeviceSelector_SelectionChanged);
      DeviceSelector.BeginSelection += new EventHandler<EventArgs>(DeviceSelector_BeginSelection);
      DeviceSelector.SelectionCanceled += new EventHandler<EventArgs>(DeviceSelector_SelectionCanceled);

      DeviceSelector.InitializeDeviceList(false, null);
      // Restores the drive letter saved by DeviceSelector_SelectionChanged; the empty default
      // applies when none has been stored.
      DeviceSelector.SelectByDriveLetter(GetStartupString("General:DefaultDeviceName", string.Empty));

      // Initialize Progress Bar ~ Default Font Selection

      ProgressControl.Font = GetProgressBarFont(ProgressControl.Font);

      // Initialize Timer for UI Updates

      m_timer = new System.Windows.Forms.Timer();
      // The timer is only started in Record_Click, where its interval is also set.
      m_timer.Tick += new EventHandler(TimerTickHandler);

      // If they gave us an argument (generally expected to be a file name), select the file

      if (initial != string.Empty)
      {
        // FileInfo turns a relative argument into a full path against the current directory; a
        // path it rejects leaves the box empty.
        try
        {
          FileInfo fi = new FileInfo(initial);
          IsoFileName.Text = fi.FullName;
        }
        catch (Exception)
        {
          // Ignore, intentionally
        }
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // OnMediaArrived - Callback for when a disk is inserted
    //

    protected override void OnMediaArrived()
    {
      m_logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 0, "OnMediaArrived called"));

      // A burn in progress owns the drive, so these events are ignored then; Done calls
      // InitializeToSelection once the worker finishes.
      if (m_burner_thread == null)
      {
        if (m_drive != null)
        {
          // The result is not checked here; InitializeToSelection initializes again and releases
          // the drive and device if that reports an error.
          m_drive.Initialize();

          m_options = m_drive.GetDefaultBurnOptions();
        }

        InitializeToSelection();
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // OnMediaRemoved - Callback for when a disk is removed
    //

    protected override void OnMediaRemoved()
    {
      m_logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 0, "OnMediaRemoved called"));

      // Same handling as OnMediaArrived, including skipping the work while a burn runs.
      if (m_burner_thread == null)
      {
        if (m_drive != null)
        {
          m_drive.Initialize();

          m_options = m_drive.GetDefaultBurnOptions();
        }

        InitializeToSelection();
      }
    }

    /////////////////////////////////////////////////////////////////////////

    private void DeviceSelector_BeginSelection(object sender, EventArgs e)
    {
      // With both released, the next InitializeToSelection opens the chosen device afresh, and a
      // cancel reopens whatever is still selected.
      if (m_drive != null)
        m_drive.Dispose();
      
      if (m_device != null)
        m_device.Dispose();

      m_drive = null;
      m_device = null;
    }

    /////////////////////////////////////////////////////////////////////////

    private void DeviceSelector_SelectionCanceled(object sender, EventArgs e)
    {
      InitializeToSelection();
    }

    /////////////////////////////////////////////////////////////////////////

    private void DeviceSelector_SelectionChanged(object sender, EventArgs args)
    {
      InitializeToSelection();

      // Only a real selection is saved, so clearing the selection keeps the previously stored
      // default.
      if (DeviceSelector.SelectedDevice != null)
        SetStartupString("General:DefaultDeviceName", DeviceSelector.SelectedDevice.DeviceLetter);
    }

    /////////////////////////////////////////////////////////////////////////

    private void InitializeToSelection()
    {
      // Brings m_device, m_drive and m_options into line with the selector. No selection releases
      // all three, a different device name reopens, and any drive left open is then initialized.
      // An error from that releases both, and the status label and tooltip are set from the
      // outcome.
      if (DeviceSelector.SelectedDevice == null)
      {
        if (m_drive != null)
        {
          m_drive.Dispose();
        }

        if (m_device != null)
        {
          m_device.Dispose();
        }

        m_drive = null;
        m_device = null;

        m_options = null;
      }
      else
      {
        DeviceInfo selection = DeviceSelector.SelectedDevice;

        // The same device name keeps the open handle, so selecting the current drive again only
        // reinitializes it.
        if ((m_drive == null) || (selection.DeviceName != m_drive.Device.Name))
        {
          if (m_drive != null)
          {
            m_drive.Dispose();
            m_drive = null;
          }

          if (m_device != null)
          {
            m_device.Dispose();
            m_device = null;
          }

          m_device = new Device(m_logger);
          
          // On a failed open no drive exists, and the label below reads "No Drive Selected".
          if (!m_device.Open(selection.DeviceName))
          {
            m_device.Dispose();
            m_device = null;
          }
          else
          {
            m_drive = new Drive(m_device);
          }
        }

        if (m_drive != null)
        {
          // A null result means success; any error releases both the drive and the device.
          DiskOperationError status = m_drive.Initialize();

          if (status != null)
          {
            m_drive.Dispose();
            m_device.Dispose();

            m_drive = null;
            m_device = null;
          }
          else
            m_options = m_drive.GetDefaultBurnOptions();
        }
      }

      /////////////////////////////////////////////////////////////////////////

      if (m_drive == null)
      {
        Status.Text = "No Drive Selected";
        toolTip1.SetToolTip(DeviceSelector, "No Drive Selected");
      }
      else
      {
        Status.Text = m_drive.StatusString;
        toolTip1.SetToolTip(DeviceSelector, m_drive.StatusString);
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // BrowseForFile_Click - Handler for the Browse for Fie Button
    //

    private void BrowseForFile_Click(object sender, EventArgs e)
    {
      // The .iso filter is listed first, so it is the default; RestoreDirectory puts back the
      // process's current directory after the dialog closes.
      OpenFileDialog dlg = new OpenFileDialog();

      dlg.Multiselect = false;
      dlg.Filter = "Disk Image Files (*.iso)|*.iso|All files (*.*)|*.*";
      dlg.RestoreDirectory = true;

      if (dlg.ShowDialog() == DialogResult.OK)
      {
        IsoFileName.Text = dlg.FileName;
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // Done - callback poster for when burn thread completes
    //

    private delegate void DoneDelegate(DiskOperationError status);

    /// <summary>
    /// Called on the GUI thread through Invoke from RecordProc. Clearing m_burner_thread lets the
    /// media callbacks act again, and the four controls disabled in Record_Click are enabled again.
    /// </summary>
    private void Done(DiskOperationError status)
    {
      m_timer.Stop();
      m_burner_thread = null;

      DeviceSelector.Enabled = true;
      Record.Enabled = true;
      IsoFileName.Enabled = true;
      BrowseForFile.Enabled = true;

      string message = "";
      string caption = "Error!";
      MessageBoxIcon icon = MessageBoxIcon.Error;

      // Null means the burn succeeded; the report compares the requested speed in m_options with
      // the drive's measured speed.
      if (status == null)
      {
        message = "The burn operation completed sucessfully\r\n";
        message = message + "Target Speed: " + m_options.Speed + "\r\n";
        message = message + "Actual Speed: " + m_drive.BurnSpeed;

        caption = "Operation Complete";
        icon = MessageBoxIcon.Information;
      }
      else
      {
        message = "The burn operation failed - " + status.Message;
      }

      // The media events of the burn's own eject came while it ran and were ignored.
      InitializeToSelection();

      // Shown after InitializeToSelection, so the status label is already current while the box is
      // open.
      MessageBox.Show(message, caption, MessageBoxButtons.OK, icon);
    }

    /////////////////////////////////////////////////////////////////////////
    // RecordProc - Burner Thread Entry Point
    //

    private void RecordProc(object param)
    {
      // Runs on the worker thread; param is the erase flag boxed by Record_Click.
      DiskOperationError status = null;

      // Subscribed only for this burn; the removal below uses a new delegate, which matches
      // because delegates compare by target and method.
      m_drive.ProgressChanged += new ProgressChangedEventHandler(ProgressHandler);
        
      // The type test guards the unboxing, so any other argument means no erase.
      if (param is bool && ((bool)param))
      {
        status = m_drive.Erase(Drive.EraseType.Quick);
      }

      FileInfo fi = new FileInfo(m_isofile);

      // The division truncates, so a trailing partial sector is not counted; for example, a
      // 4097-byte file counts as 2 sectors of 2048 bytes. The comparison is strict, so an image
      // that exactly equals the capacity is refused. After a failed erase nothing is burned.
      if (status == null && (fi.Length / DiskContents.SectorSize) < m_drive.WritableCapacityInSectors)
      {
        // The image has one Mode 1 data track read straight from the file.
        DiskBurnImage image = new DiskBurnImage(m_logger);
        FileDataSource source = new FileDataSource(m_isofile);
        TrackBurnImage track = new TrackBurnImage(TrackBurnImage.TrackType.Mode1Data, source);

        image.AddTrack(track);

        UInt64 size;
        status = m_drive.BurnDisk(m_options, image, out size);

        if (status == null)
        {
          // Ejects only after a successful burn.
          m_drive.EjectDisk();
        }
      }
      else if (status == null)
      {
        string s = "the image selected '" + m_isofile + "' is larger than the writable space on the disk (";
        s = s + m_drive.WritableCapacityInSectors.ToString() + " sectors)";

        // Turns the size refusal into an error that Done reports like any other failure.
        status = new BurnerError(s);
      }

      m_drive.ProgressChanged -= new ProgressChangedEventHandler(ProgressHandler);

      // Invoke is synchronous, so the worker thread waits until Done returns, including while its
      // message box is open.
      Invoke(new DoneDelegate(Done), new object[] { status });
    }

    /////////////////////////////////////////////////////////////////////////
    // Record_Click - Handler for record button
    //

    private void Record_Click(object sender, EventArgs e)
    {
      bool erase = false;
      m_isofile = IsoFileName.Text;

      if (m_isofile.Length == 0)
      {
        MessageBox.Show("You did not select an ISO file.  Please select a valid ISO file to record to disk", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);

        return;
      }
      else if (!File.Exists(m_isofile))
      {
        string msg = "The file '" + m_isofile + "' does not exist.  Please select a valid ISO file to burn";

        MessageBox.Show(msg, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);

        return;
      }

      if (m_drive == null)
      {
        MessageBox.Show("No Drive Selected", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // Reinitializes to read the current media before the support and blank checks.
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

      DiskInformation info = new DiskInformation();

      // Only the rewritable profiles are checked for existing content; other media go straight to
      // burning without a prompt.
      if ((m_drive.CurrentProfile == Drive.SupportedProfiles.CDReWritable) ||
        (m_drive.CurrentProfile == Drive.SupportedProfiles.DVDDualLayerReWritable) ||
        (m_drive.CurrentProfile == Drive.SupportedProfiles.DVDReWritable))
      {
        // If the disk information cannot be read, there is no prompt and no erase.
        if ((m_device.ReadDiskInformation(out info) == Device.CommandStatus.Success) && (info.DiskStatus != DiskInformation.DiskStatusType.Empty))
        {
          DialogResult result = MessageBox.Show("The disk in the drive is not erased.  Do you wish to erase the disk?", "Erase", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

          if (result == DialogResult.No)
          {
            MessageBox.Show("Insert a blank disk and press 'Burn Disk' again.");
            return;
          }

          erase = true;
        }
      }

      // Disabled before the thread starts so no second burn or drive change can begin; Done
      // enables them again.
      Record.Enabled = false;
      DeviceSelector.Enabled = false;
      IsoFileName.Enabled = false;
      BrowseForFile.Enabled = false;

      m_burner_thread = new Thread(new ParameterizedThreadStart(RecordProc));
      m_burner_thread.Start(erase);

      m_start = DateTime.Now;

      // A one-second interval suits the elapsed display, which shows whole seconds.
      m_timer.Interval = 1000;
      m_timer.Tag = this;
      m_timer.Start();
    }

    /////////////////////////////////////////////////////////////////////////
    // TimerTickHandler - entry point for tick events from the timer (on GUI thread)
    //

    private void TimerTickHandler(object sender, EventArgs args)
    {
      TimerTickCallback();
    }

    /////////////////////////////////////////////////////////////////////////
    // TimerTickDelegate - Delegate type for TimerTickCallback
    //

    private delegate void TimerTickDelegate();

    /////////////////////////////////////////////////////////////////////////
    // TimerTickCallback - Called to process timer pings
    //

    private void TimerTickCallback()
    {
      // A Forms timer ticks on the GUI thread, so the Invoke branch only serves calls made from
      // other threads.
      if (this.InvokeRequired)
      {
        Invoke(new TimerTickDelegate(TimerTickCallback));
      }
      else
      {
        TimeSpan diff = DateTime.Now - m_start;

        // Minutes are not wrapped at 60: 125 seconds gives TotalMinutes 2.08 and Seconds 5, shown
        // as "2:05", and 75 minutes shows "75:00".
        this.ElapsedTime.Text = "Elapsed Time: " + ((int)diff.TotalMinutes).ToString() + ":" + diff.Seconds.ToString("D2");

        // A zero length is skipped so the bar never gets a zero maximum. The bar shows the filled
        // part, for example a length of 4096 with 1024 available gives 3072.
        if (m_drive.BufferLength != 0)
        {
          this.BufferLevel.Maximum = m_drive.BufferLength;
          if (m_drive.BufferAvailable <= m_drive.BufferLength)
            this.BufferLevel.Value = m_drive.BufferLength - m_drive.BufferAvailable;
        }
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // ProgressHandlerDelegate - Delegate Type for ProgressHandler
    //

    private delegate void ProgressHandlerDelegate(object sender, ProgressChangedEventArgs args);

    /////////////////////////////////////////////////////////////////////////
    // ProgressHandler - Process progress changed events
    //

    private void ProgressHandler(object sender, ProgressChangedEventArgs args)
    {
      // Progress events come from the worker thread, and Invoke moves them to the GUI thread and
      // blocks the worker until they are handled.
      if (this.InvokeRequired)
      {
        Invoke(new ProgressHandlerDelegate(ProgressHandler), new object[] { sender, args });
      }
      else
      {
        // The percentage is expected to stay inside the bar's range of 0 to 100.
        ProgressControl.Value = args.ProgressPercentage;

        if (args.UserState is ProgressText)
        {
          ProgressText text = (ProgressText)args.UserState;

          ProgressControl.Text = text.LongName;
          // The window title shows the short name and percent, for example "Burning ( 42% )".
          this.TopLevelControl.Text = text.ShortName + " ( " + args.ProgressPercentage.ToString() + "% )";
        }
        else if (args.UserState is string)
        {
          ProgressControl.Text = (string)args.UserState;
        }
      }
    }

    private void logWindowToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Controls.LoggingOptionsForm dlg = new LoggingOptionsForm();

      dlg.MyLogger = m_logger;

      // Settings are saved only when the dialog returns OK.
      if (dlg.ShowDialog() == DialogResult.OK)
      {
        SaveLoggerSettings();
      }
    }

    private void driveToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (m_drive == null)
      {
        string msg = "No Drive Selected";
        string caption = "Cannot Set Burn Options";

        MessageBox.Show(msg, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        return;
      }

      // The current options are passed in, and a null result falls back to the drive's defaults.
      m_options = m_drive.GetBurnOptions(m_options);

      if (m_options == null)
        m_options = m_drive.GetDefaultBurnOptions();
    }

    private void selectIsoImageMenuItem_Click(object sender, EventArgs e)
    {
      // The menu item reuses the browse button's handler.
      BrowseForFile_Click(sender, e);
    }

    private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
    {
      Close();
    }
  }
}
