/*
 * Implements the launcher window for a set of disc tools. Each task is a TaskButton on a tab page,
 * paired with a label through its BuddyControl. Hovering over a button lights it, turns its label
 * yellow and shows help text looked up by the button's DescriptionText. Clicking a button either
 * starts a separate executable through RunProgram or opens a font dialog on the Settings tab.
 * RunProgram keeps at most one running process per executable name in m_processes, and the Exited
 * handler removes that entry again. The constructor loads the help file and builds the controls
 * before it collects the buttons, because collection walks the tab pages that InitializeComponent
 * creates.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using Valvidor.Logging;
using Valvidor.Controls;
using System.Collections.Generic;

namespace Valvidor.Author {
    public class AuthorForm : ValvidorBurnBaseForm {
        /// <summary>
        /// Holds the TaskButtons found directly on the tab pages. The Settings tab contributes
        /// SetMainFontButton, so the list is never empty once the constructor finishes, and
        /// SetMainFontButton_Click relies on that when it reads element 0.
        /// </summary>
        private IList<TaskButton> m_buttons;

        private HelpTextManager m_help_manager;
        /// <summary>
        /// Keyed by the bare executable name passed to RunProgram, not by the resolved path.
        /// CreateDataCDTask and CreateMp3CDTask both start "Valvidor.CreateDataDisk.exe", so they
        /// share one entry, and while either is running the other shows the "already running"
        /// message.
        /// </summary>
        private IDictionary<string, Process> m_processes;

        public AuthorForm() {
            m_logger = new Logger();
            m_buttons = new List<TaskButton>();
            m_processes = new Dictionary<string, Process>();
            m_help_manager = new HelpTextManager();
            // The help manager is loaded before any button exists, so TaskButtonEnter can query it
            // as soon as hover handlers are attached.
            m_help_manager.LoadHelpFile("CDAuthorHelp.xml");
            InitializeComponent();
            this.HelpButton = true;
            // Must run after InitializeComponent, since it walks TabControl.TabPages, which only
            // exist once the designer code has built them.
            this.InitializeTaskButtons();
            Font lbl_font = null;
            // Each button must have a buddy label, because the hover and font handlers dereference
            // BuddyControl with no check. The label font is derived once, from the first button's
            // buddy font, and that one Font object is then assigned to every buddy label.
            foreach (TaskButton button in m_buttons) {
                if (button.BuddyControl == null) {
                    throw new Exception(button.DescriptionText + " button has no buddy control");
                }
                button.HelpRequested += new HelpEventHandler(this.HelpText_ButtonHelpRequested);
                if (lbl_font == null) {
                    lbl_font = GetAuthorLabelFont(button.BuddyControl.Font);
                }
                button.BuddyControl.Font = lbl_font;
            }
            // Repaints every page so the labels draw with the font just assigned.
            foreach (TabPage page in TabControl.TabPages) {
                page.Invalidate();
            }
            HelpText.Font = GetAuthorHelpFont(HelpText.Font);
            HelpText.Invalidate();
        }

        /// <summary>
        /// Attaches the hover handlers to each collected button. Calling this twice would add the
        /// buttons to m_buttons again and attach each handler twice.
        /// </summary>
        private void InitializeTaskButtons() {
            this.FindAllTaskButtons();
            foreach (TaskButton button in m_buttons) {
                button.MouseLeave += new EventHandler(this.TaskButtonLeave);
                button.MouseEnter += new EventHandler(this.TaskButtonEnter);
            }
        }

        /// <summary>
        /// Undoes TaskButtonEnter by switching off the colour drawing, clearing the help box and
        /// returning the label to LightGray. It then calls Select on the form itself.
        /// </summary>
        private void TaskButtonLeave(object sender, EventArgs args) {
            if (sender is TaskButton) {
                TaskButton button = (TaskButton)sender;
                button.DrawInColor = false;
                HelpText.Text = "";
                button.BuddyControl.ForeColor = Color.LightGray;
                this.Select();
            }
        }

        /// <summary>
        /// The help string is looked up by DescriptionText. For example, RipMusicTask asks for
        /// "RipAudioCD".
        /// </summary>
        private void TaskButtonEnter(object sender, EventArgs args) {
            if (sender is TaskButton) {
                TaskButton button = (TaskButton)sender;
                button.DrawInColor = true;
                HelpText.Text = m_help_manager.GetHelpString(button.DescriptionText);
                button.BuddyControl.ForeColor = Color.Yellow;
            }
        }

        /// <summary>
        /// Looks only at the direct children of each TabPage, so a TaskButton placed inside a panel
        /// or group box on a page would not be collected and would get no hover or help handling.
        /// </summary>
        private void FindAllTaskButtons() {
            foreach (TabPage page in TabControl.TabPages) {
                foreach (Control ctl in page.Controls) {
                    if (ctl is TaskButton) {
                        TaskButton button = (TaskButton)ctl;
                        m_buttons.Add(button);
                    }
                }
            }
        }

        /// <summary>
        /// Looks next to this assembly first. Otherwise it goes three directory levels up and into
        /// the program's own build folder, keeping the last folder name. Example: with the assembly
        /// in X\Valvidor.Author\bin\Debug, "Valvidor.BurnIso.exe" resolves to
        /// X\Valvidor.BurnIso\bin\Debug\Valvidor.BurnIso.exe. The fallback is not checked here;
        /// RunProgram checks it.
        /// </summary>
        private string GetProgramPath(string pgm) {
            Assembly asm = this.GetType().Assembly;
            string dir = Path.GetDirectoryName(asm.Location);
            string path_name = Path.Combine(dir, pgm);
            if (File.Exists(path_name)) {
                return path_name;
            }
            string dirname = Path.GetFileName(dir);
            dir = Path.GetDirectoryName(dir);
            dir = Path.GetDirectoryName(dir);
            dir = Path.GetDirectoryName(dir);
            dir = Path.Combine(dir, Path.GetFileNameWithoutExtension(pgm));
            dir = Path.Combine(dir, "bin");
            dir = Path.Combine(dir, dirname);
            return Path.Combine(dir, pgm);
        }

        private void RunProgram(string pgm) {
            RunProgram(pgm, string.Empty);
        }

        /// <summary>
        /// If an entry exists but its process has already exited, and its Exited event has not yet
        /// been handled, the entry is cleaned up first and the call repeats. The repeat cannot
        /// loop, because ProgramExited has removed the key by then.
        /// </summary>
        private void RunProgram(string pgm, string args) {
            if (m_processes.ContainsKey(pgm)) {
                Process p = m_processes[pgm];
                if (p.HasExited) {
                    ProgramExited(p, null);
                    this.RunProgram(pgm, args);
                } else {
                    MessageBox.Show("This program is already running");
                }
                return;
            }
            string path_name = this.GetProgramPath(pgm);
            // The path returned by GetProgramPath may not exist when neither the assembly folder
            // nor the build-folder fallback contains the program.
            if (!File.Exists(path_name)) {
                string msg = "Cannot find program '" + pgm + "' - please re-install ValvidorBurn";
                MessageBox.Show(msg, "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            Process proc;
            // An empty args string selects the overload without arguments.
            if (args != string.Empty) {
                proc = Process.Start(path_name, args);
            } else {
                proc = Process.Start(path_name);
            }
            // Exited runs on this form's thread, the one that uses m_processes.
            proc.SynchronizingObject = this;
            // Without EnableRaisingEvents the Exited event never fires, and the entry would stay
            // until the next RunProgram call for the same name finds HasExited.
            proc.EnableRaisingEvents = true;
            proc.Exited += new EventHandler(this.ProgramExited);
            // Stored only after the handler is attached, so an exit is either caught by the event
            // or found later through HasExited.
            m_processes[pgm] = proc;
        }

        /// <summary>
        /// Matches the process by reference, then removes and disposes it. A sender not in the map,
        /// such as a second call for the same process, removes nothing.
        /// </summary>
        private void ProgramExited(object sender, EventArgs args) {
            string path_name = "";
            // The key is only recorded inside the loop. Removing it while enumerating Keys would
            // throw, so the removal happens after the loop.
            foreach (string key in m_processes.Keys) {
                if (m_processes[key] == sender) {
                    path_name = key;
                    break;
                }
            }
            if (path_name != "") {
                m_processes[path_name].Dispose();
                m_processes.Remove(path_name);
            }
        }

        private void NotImplemented() {
            MessageBox.Show("This function is not yet implemented, stay tuned to http://project.example for future details.",
                "Not Implemented", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void BurnCDIsoTask_Click(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.BurnIso.exe");
        }

        private void CreateDataCDTask_Click(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.CreateDataDisk.exe");
        }

        private void EraseDiskTask_Click_1(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.EraseDisk.exe");
        }

        private void CreateMusicCDTask_Click(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.CreateAudioDisk.exe");
        }

        private void RipMusicTask_Click(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.RipAudio.exe");
        }

        private void CreateMp3CDTask_Click(object sender, System.EventArgs e) {
            // Starts the data-disk program with arguments that set its title, a file extension and
            // an option that hides the image settings.
            this.RunProgram("Valvidor.CreateDataDisk.exe", "-title \"Create MP3 Disk\" -ext mp3 -hide-image-settings");
        }

        private void CreateVideoVCD_Click(object sender, System.EventArgs e) {
            this.NotImplemented();
        }

        private void CreateVideoDVD_Click(object sender, System.EventArgs e) {
            this.NotImplemented();
        }

        private void CopyDiskButton_Click(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.CopyDisk.exe");
        }

        private void GetInfo_Click(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.GetInfo.exe");
        }

        private void DriveExplorer_Click(object sender, System.EventArgs e) {
            this.RunProgram("Valvidor.DriveExplorer.exe");
        }

        private void DvdExplorer_Click(object sender, System.EventArgs e) {
            this.NotImplemented();
        }

        private void ShowModules_Click(object sender, System.EventArgs e) {
            // Shown modally, and disposed once the dialog closes.
            Valvidor.Controls.ModuleVersionForm frm = new Valvidor.Controls.ModuleVersionForm(this.GetVersion());
            frm.ShowDialog();
            frm.Dispose();
        }

        // Settings

        private void SetMainFontButton_Click(object sender, System.EventArgs e) {
            // The dialog opens with the current label font. Any result other than Cancel applies
            // the chosen font to every buddy label and passes it to the base-class setter.
            FontDialog dialog = new FontDialog();
            dialog.ShowColor = false;
            dialog.Font = m_buttons[0].BuddyControl.Font;
            if (dialog.ShowDialog() != DialogResult.Cancel) {
                foreach (TaskButton button in m_buttons) {
                    button.BuddyControl.Font = dialog.Font;
                }
                this.SetAuthorLabelFont(dialog.Font);
            }
        }

        private void BarFontButton_Click(object sender, System.EventArgs e) {
            FontDialog dialog = new FontDialog();
            dialog.ShowColor = false;
            // GetProgressBarFont receives a 14-point generic serif font as its argument. Whatever
            // it returns seeds the dialog.
            Font default_font = new Font(FontFamily.GenericSerif, 14);
            dialog.Font = GetProgressBarFont(default_font);
            if (dialog.ShowDialog() != DialogResult.Cancel) {
                SetProgressBarFont(dialog.Font);
            }
        }

        private void SetHelpFontButton_Click(object sender, System.EventArgs e) {
            FontDialog dialog = new FontDialog();
            dialog.ShowColor = false;
            // Changes the help box immediately and also passes the font to the base-class setter.
            dialog.Font = HelpText.Font;
            if (dialog.ShowDialog() != DialogResult.Cancel) {
                HelpText.Font = dialog.Font;
                SetAuthorHelpFont(dialog.Font);
            }
        }


        /// <summary>
        /// A TaskButton sender opens the help file's keyword index at the button's DescriptionText.
        /// Any other sender opens the table of contents. The args parameter is never read, which is
        /// why OnControlHelp can pass null.
        /// </summary>
        private void HelpText_ButtonHelpRequested(object sender, HelpEventArgs args) {
            if (sender is TaskButton) {
                TaskButton button = (TaskButton)sender;
                Help.ShowHelp(this, GetHelpFilePath(), HelpNavigator.KeywordIndex, button.DescriptionText);
            } else {
                Help.ShowHelp(this, GetHelpFilePath(), HelpNavigator.TableOfContents);
            }
        }

        protected override void OnControlHelp(object sender, EventArgs args) {
            this.HelpText_ButtonHelpRequested(sender, null);
        }

        /// <summary>
        /// InitializeComponent never assigns components, so the null check is what keeps this from
        /// throwing.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if(disposing) {
                if(components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.TextBox HelpText;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private Valvidor.Controls.TaskButton taskButton1;
        private Valvidor.Controls.TaskButton taskButton2;
        private Valvidor.Controls.TaskButton taskButton3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private Valvidor.Controls.TaskButton taskButton4;
        private Valvidor.Controls.TaskButton taskButton5;
        private Valvidor.Controls.TaskButton taskButton6;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private Valvidor.Controls.TaskButton taskButton7;
        private Valvidor.Controls.TaskButton taskButton8;
        private Valvidor.Controls.TaskButton taskButton9;
        private System.Windows.Forms.TabPage DataTab;
        private System.Windows.Forms.Label BuddyBurnIsoImage;
        private Valvidor.Controls.TaskButton BurnCDIsoTask;
        private System.Windows.Forms.Label BuddyCreateDataCD;
        private System.Windows.Forms.Label label2;
        private Valvidor.Controls.TaskButton CreateDataCDTask;
        /// <summary>
        /// This field has the same name as the System.Windows.Forms.TabControl type. Inside this
        /// class, TabControl refers to the field.
        /// </summary>
        private System.Windows.Forms.TabControl TabControl;

        private System.Windows.Forms.TabPage AudioTab;
        private System.Windows.Forms.Label BuddyCreateMP3CD;
        private System.Windows.Forms.Label BuddyRipAudioCD;
        private System.Windows.Forms.Label BuddyCreateAudio;
        private Valvidor.Controls.TaskButton CreateMp3CDTask;
        private Valvidor.Controls.TaskButton RipMusicTask;
        private Valvidor.Controls.TaskButton CreateMusicCDTask;
        private System.Windows.Forms.TabPage Video;
        private System.Windows.Forms.TabPage UtilityTab;
        private System.Windows.Forms.Label BuddyEraseDisk;
        private Valvidor.Controls.TaskButton EraseDiskTask;
        private System.Windows.Forms.Label BuddyCreateVideoVCD;
        private Valvidor.Controls.TaskButton CreateVideoVCD;
        private System.Windows.Forms.Label BuddyCreateVideoDVD;
        private Valvidor.Controls.TaskButton CreateVideoDVD;
        private System.Windows.Forms.Label BuddyCopyDisk;
        private Valvidor.Controls.TaskButton CopyDiskButton;
        private System.Windows.Forms.Label BuddyGetInfo;
        private Valvidor.Controls.TaskButton GetInfo;
        private System.Windows.Forms.TabPage ProgramInfo;
        private System.Windows.Forms.Label BuddyShowModules;
        private Valvidor.Controls.TaskButton ShowModules;
        private Valvidor.Controls.TaskButton DriveExplorer;
        private System.Windows.Forms.Label BuddyDriveExplore;
        private System.Windows.Forms.Label BuddyDvdExplorer;
        private Valvidor.Controls.TaskButton DvdExplorer;
        private TabPage Settings;
        private Label SetMainFont;
        private Valvidor.Controls.TaskButton SetMainFontButton;
        private Label SetBarFont;
        private Valvidor.Controls.TaskButton BarFontButton;
        private Label SetHelpFont;
        private Valvidor.Controls.TaskButton SetHelpFontButton;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Builds the tabs in the order Data, Audio, Video, Utilities, Settings and Program
        /// Information. This is where each button gets its BuddyControl, DescriptionText and Click
        /// handler. A few buttons start with DrawInColor set to true until the first MouseLeave
        /// resets them.
        /// </summary>
        private void InitializeComponent() {
            this.HelpText = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.taskButton1 = new Valvidor.Controls.TaskButton();
            this.taskButton2 = new Valvidor.Controls.TaskButton();
            this.taskButton3 = new Valvidor.Controls.TaskButton();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.taskButton4 = new Valvidor.Controls.TaskButton();
            this.taskButton5 = new Valvidor.Controls.TaskButton();
            this.taskButton6 = new Valvidor.Controls.TaskButton();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.taskButton7 = new Valvidor.Controls.TaskButton();
            this.taskButton8 = new Valvidor.Controls.TaskButton();
            this.taskButton9 = new Valvidor.Controls.TaskButton();
            this.DataTab = new System.Windows.Forms.TabPage();
            this.BuddyBurnIsoImage = new System.Windows.Forms.Label();
            this.BurnCDIsoTask = new Valvidor.Controls.TaskButton();
            this.BuddyCreateDataCD = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.CreateDataCDTask = new Valvidor.Controls.TaskButton();
            this.TabControl = new System.Windows.Forms.TabControl();
            this.AudioTab = new System.Windows.Forms.TabPage();
            this.BuddyCreateMP3CD = new System.Windows.Forms.Label();
            this.BuddyRipAudioCD = new System.Windows.Forms.Label();
            this.BuddyCreateAudio = new System.Windows.Forms.Label();
            this.CreateMp3CDTask = new Valvidor.Controls.TaskButton();
            this.RipMusicTask = new Valvidor.Controls.TaskButton();
            this.CreateMusicCDTask = new Valvidor.Controls.TaskButton();
            this.Video = new System.Windows.Forms.TabPage();
            this.BuddyCreateVideoDVD = new System.Windows.Forms.Label();
            this.CreateVideoDVD = new Valvidor.Controls.TaskButton();
            this.BuddyCreateVideoVCD = new System.Windows.Forms.Label();
            this.CreateVideoVCD = new Valvidor.Controls.TaskButton();
            this.UtilityTab = new System.Windows.Forms.TabPage();
            this.BuddyDvdExplorer = new System.Windows.Forms.Label();
            this.DvdExplorer = new Valvidor.Controls.TaskButton();
            this.BuddyDriveExplore = new System.Windows.Forms.Label();
            this.DriveExplorer = new Valvidor.Controls.TaskButton();
            this.BuddyGetInfo = new System.Windows.Forms.Label();
            this.GetInfo = new Valvidor.Controls.TaskButton();
            this.BuddyCopyDisk = new System.Windows.Forms.Label();
            this.CopyDiskButton = new Valvidor.Controls.TaskButton();
            this.BuddyEraseDisk = new System.Windows.Forms.Label();
            this.EraseDiskTask = new Valvidor.Controls.TaskButton();
            this.Settings = new System.Windows.Forms.TabPage();
            this.SetHelpFont = new System.Windows.Forms.Label();
            this.SetHelpFontButton = new Valvidor.Controls.TaskButton();
            this.SetBarFont = new System.Windows.Forms.Label();
            this.BarFontButton = new Valvidor.Controls.TaskButton();
            this.SetMainFont = new System.Windows.Forms.Label();
            this.SetMainFontButton = new Valvidor.Controls.TaskButton();
            this.ProgramInfo = new System.Windows.Forms.TabPage();
            this.BuddyShowModules = new System.Windows.Forms.Label();
            this.ShowModules = new Valvidor.Controls.TaskButton();
            this.DataTab.SuspendLayout();
            this.TabControl.SuspendLayout();
            this.AudioTab.SuspendLayout();
            this.Video.SuspendLayout();
            this.UtilityTab.SuspendLayout();
            this.Settings.SuspendLayout();
            this.ProgramInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // HelpText
            // 
            this.HelpText.BackColor = System.Drawing.Color.Black;
            this.HelpText.Font = new System.Drawing.Font("Comic Sans MS", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HelpText.ForeColor = System.Drawing.Color.Yellow;
            this.HelpText.Location = new System.Drawing.Point(450, 36);
            this.HelpText.Multiline = true;
            this.HelpText.Name = "HelpText";
            this.HelpText.ReadOnly = true;
            this.HelpText.Size = new System.Drawing.Size(330, 518);
            this.HelpText.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.LightGray;
            this.label3.Location = new System.Drawing.Point(116, 151);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(124, 23);
            this.label3.TabIndex = 5;
            this.label3.Text = "Create MP3 CD";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = System.Drawing.Color.LightGray;
            this.label4.Location = new System.Drawing.Point(116, 92);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(109, 23);
            this.label4.TabIndex = 4;
            this.label4.Text = "Rip Audio CD";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.ForeColor = System.Drawing.Color.LightGray;
            this.label5.Location = new System.Drawing.Point(116, 24);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(133, 23);
            this.label5.TabIndex = 3;
            this.label5.Text = "Create Audio CD";
            // 
            // taskButton1
            // 
            this.taskButton1.BuddyControl = this.label3;
            this.taskButton1.DescriptionText = "CreateMp3CD";
            this.taskButton1.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CDDisabled));
            this.taskButton1.DrawInColor = false;
            this.taskButton1.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CD));
            this.taskButton1.Location = new System.Drawing.Point(22, 151);
            this.taskButton1.Name = "taskButton1";
            this.taskButton1.Size = new System.Drawing.Size(69, 30);
            this.taskButton1.TabIndex = 2;
            this.taskButton1.Text = "taskButton1";
            this.taskButton1.UseVisualStyleBackColor = true;
            // 
            // taskButton2
            // 
            this.taskButton2.BuddyControl = this.label4;
            this.taskButton2.DescriptionText = "RipAudioCD";
            this.taskButton2.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCDDisabled));
            this.taskButton2.DrawInColor = false;
            this.taskButton2.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCD));
            this.taskButton2.Location = new System.Drawing.Point(22, 85);
            this.taskButton2.Name = "taskButton2";
            this.taskButton2.Size = new System.Drawing.Size(69, 30);
            this.taskButton2.TabIndex = 1;
            this.taskButton2.Text = "taskButton1";
            this.taskButton2.UseVisualStyleBackColor = true;
            // 
            // taskButton3
            // 
            this.taskButton3.BuddyControl = this.label5;
            this.taskButton3.DescriptionText = "BurnAudioCD";
            this.taskButton3.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCDDisabled));
            this.taskButton3.DrawInColor = false;
            this.taskButton3.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCD));
            this.taskButton3.Location = new System.Drawing.Point(22, 22);
            this.taskButton3.Name = "taskButton3";
            this.taskButton3.Size = new System.Drawing.Size(69, 30);
            this.taskButton3.TabIndex = 0;
            this.taskButton3.Text = "CreateMusicCDButton";
            this.taskButton3.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.ForeColor = System.Drawing.Color.LightGray;
            this.label6.Location = new System.Drawing.Point(116, 151);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(124, 23);
            this.label6.TabIndex = 5;
            this.label6.Text = "Create MP3 CD";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.ForeColor = System.Drawing.Color.LightGray;
            this.label7.Location = new System.Drawing.Point(116, 92);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(109, 23);
            this.label7.TabIndex = 4;
            this.label7.Text = "Rip Audio CD";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.ForeColor = System.Drawing.Color.LightGray;
            this.label8.Location = new System.Drawing.Point(116, 24);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(133, 23);
            this.label8.TabIndex = 3;
            this.label8.Text = "Create Audio CD";
            // 
            // taskButton4
            // 
            this.taskButton4.BuddyControl = this.label6;
            this.taskButton4.DescriptionText = "CreateMp3CD";
            this.taskButton4.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CDDisabled));
            this.taskButton4.DrawInColor = false;
            this.taskButton4.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CD));
            this.taskButton4.Location = new System.Drawing.Point(22, 151);
            this.taskButton4.Name = "taskButton4";
            this.taskButton4.Size = new System.Drawing.Size(69, 30);
            this.taskButton4.TabIndex = 2;
            this.taskButton4.Text = "taskButton1";
            this.taskButton4.UseVisualStyleBackColor = true;
            // 
            // taskButton5
            // 
            this.taskButton5.BuddyControl = this.label7;
            this.taskButton5.DescriptionText = "RipAudioCD";
            this.taskButton5.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCDDisabled));
            this.taskButton5.DrawInColor = false;
            this.taskButton5.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCD));
            this.taskButton5.Location = new System.Drawing.Point(22, 85);
            this.taskButton5.Name = "taskButton5";
            this.taskButton5.Size = new System.Drawing.Size(69, 30);
            this.taskButton5.TabIndex = 1;
            this.taskButton5.Text = "taskButton1";
            this.taskButton5.UseVisualStyleBackColor = true;
            // 
            // taskButton6
            // 
            this.taskButton6.BuddyControl = this.label8;
            this.taskButton6.DescriptionText = "BurnAudioCD";
            this.taskButton6.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCDDisabled));
            this.taskButton6.DrawInColor = false;
            this.taskButton6.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCD));
            this.taskButton6.Location = new System.Drawing.Point(22, 22);
            this.taskButton6.Name = "taskButton6";
            this.taskButton6.Size = new System.Drawing.Size(69, 30);
            this.taskButton6.TabIndex = 0;
            this.taskButton6.Text = "CreateMusicCDButton";
            this.taskButton6.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.ForeColor = System.Drawing.Color.LightGray;
            this.label9.Location = new System.Drawing.Point(116, 151);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(124, 23);
            this.label9.TabIndex = 5;
            this.label9.Text = "Create MP3 CD";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.ForeColor = System.Drawing.Color.LightGray;
            this.label10.Location = new System.Drawing.Point(116, 92);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(109, 23);
            this.label10.TabIndex = 4;
            this.label10.Text = "Rip Audio CD";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.ForeColor = System.Drawing.Color.LightGray;
            this.label11.Location = new System.Drawing.Point(116, 24);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(133, 23);
            this.label11.TabIndex = 3;
            this.label11.Text = "Create Audio CD";
            // 
            // taskButton7
            // 
            this.taskButton7.BuddyControl = this.label9;
            this.taskButton7.DescriptionText = "CreateMp3CD";
            this.taskButton7.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CDDisabled));
            this.taskButton7.DrawInColor = false;
            this.taskButton7.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CD));
            this.taskButton7.Location = new System.Drawing.Point(22, 151);
            this.taskButton7.Name = "taskButton7";
            this.taskButton7.Size = new System.Drawing.Size(69, 30);
            this.taskButton7.TabIndex = 2;
            this.taskButton7.Text = "taskButton1";
            this.taskButton7.UseVisualStyleBackColor = true;
            // 
            // taskButton8
            // 
            this.taskButton8.BuddyControl = this.label10;
            this.taskButton8.DescriptionText = "RipAudioCD";
            this.taskButton8.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCDDisabled));
            this.taskButton8.DrawInColor = false;
            this.taskButton8.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCD));
            this.taskButton8.Location = new System.Drawing.Point(22, 85);
            this.taskButton8.Name = "taskButton8";
            this.taskButton8.Size = new System.Drawing.Size(69, 30);
            this.taskButton8.TabIndex = 1;
            this.taskButton8.Text = "taskButton1";
            this.taskButton8.UseVisualStyleBackColor = true;
            // 
            // taskButton9
            // 
            this.taskButton9.BuddyControl = this.label11;
            this.taskButton9.DescriptionText = "BurnAudioCD";
            this.taskButton9.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCDDisabled));
            this.taskButton9.DrawInColor = false;
            this.taskButton9.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCD));
            this.taskButton9.Location = new System.Drawing.Point(22, 22);
            this.taskButton9.Name = "taskButton9";
            this.taskButton9.Size = new System.Drawing.Size(69, 30);
            this.taskButton9.TabIndex = 0;
            this.taskButton9.Text = "CreateMusicCDButton";
            this.taskButton9.UseVisualStyleBackColor = true;
            // 
            // DataTab
            // 
            this.DataTab.BackColor = System.Drawing.Color.Black;
            this.DataTab.Controls.Add(this.BuddyBurnIsoImage);
            this.DataTab.Controls.Add(this.BurnCDIsoTask);
            this.DataTab.Controls.Add(this.BuddyCreateDataCD);
            this.DataTab.Controls.Add(this.label2);
            this.DataTab.Controls.Add(this.CreateDataCDTask);
            this.DataTab.Location = new System.Drawing.Point(4, 22);
            this.DataTab.Name = "DataTab";
            this.DataTab.Padding = new System.Windows.Forms.Padding(3);
            this.DataTab.Size = new System.Drawing.Size(426, 514);
            this.DataTab.TabIndex = 1;
            this.DataTab.Text = "Data";
            // 
            // BuddyBurnIsoImage
            // 
            this.BuddyBurnIsoImage.AutoSize = true;
            this.BuddyBurnIsoImage.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyBurnIsoImage.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyBurnIsoImage.Location = new System.Drawing.Point(116, 76);
            this.BuddyBurnIsoImage.Name = "BuddyBurnIsoImage";
            this.BuddyBurnIsoImage.Size = new System.Drawing.Size(99, 23);
            this.BuddyBurnIsoImage.TabIndex = 8;
            this.BuddyBurnIsoImage.Text = "Burn Image";
            // 
            // BurnCDIsoTask
            // 
            this.BurnCDIsoTask.BuddyControl = this.BuddyBurnIsoImage;
            this.BurnCDIsoTask.DescriptionText = "BurnImage";
            this.BurnCDIsoTask.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateIsoCDDisabled));
            this.BurnCDIsoTask.DrawInColor = false;
            this.BurnCDIsoTask.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateIsoCD));
            this.BurnCDIsoTask.Location = new System.Drawing.Point(22, 72);
            this.BurnCDIsoTask.Name = "BurnCDIsoTask";
            this.BurnCDIsoTask.Size = new System.Drawing.Size(69, 30);
            this.BurnCDIsoTask.TabIndex = 7;
            this.BurnCDIsoTask.Text = "BurnIsoImage";
            this.BurnCDIsoTask.UseVisualStyleBackColor = true;
            this.BurnCDIsoTask.Click += new System.EventHandler(this.BurnCDIsoTask_Click);
            // 
            // BuddyCreateDataCD
            // 
            this.BuddyCreateDataCD.AutoSize = true;
            this.BuddyCreateDataCD.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyCreateDataCD.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyCreateDataCD.Location = new System.Drawing.Point(114, 26);
            this.BuddyCreateDataCD.Name = "BuddyCreateDataCD";
            this.BuddyCreateDataCD.Size = new System.Drawing.Size(148, 23);
            this.BuddyCreateDataCD.TabIndex = 6;
            this.BuddyCreateDataCD.Text = "Create Data Disk";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.LightGray;
            this.label2.Location = new System.Drawing.Point(116, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(137, 23);
            this.label2.TabIndex = 5;
            this.label2.Text = "Create Data CD";
            // 
            // CreateDataCDTask
            // 
            this.CreateDataCDTask.BuddyControl = this.BuddyCreateDataCD;
            this.CreateDataCDTask.DescriptionText = "CreateDataDisk";
            this.CreateDataCDTask.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateDataCDDisabled));
            this.CreateDataCDTask.DrawInColor = false;
            this.CreateDataCDTask.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateDataCD));
            this.CreateDataCDTask.Location = new System.Drawing.Point(22, 25);
            this.CreateDataCDTask.Name = "CreateDataCDTask";
            this.CreateDataCDTask.Size = new System.Drawing.Size(69, 30);
            this.CreateDataCDTask.TabIndex = 4;
            this.CreateDataCDTask.Text = "CeateDataCD";
            this.CreateDataCDTask.UseVisualStyleBackColor = true;
            this.CreateDataCDTask.Click += new System.EventHandler(this.CreateDataCDTask_Click);
            // 
            // TabControl
            // 
            this.TabControl.Controls.Add(this.DataTab);
            this.TabControl.Controls.Add(this.AudioTab);
            this.TabControl.Controls.Add(this.Video);
            this.TabControl.Controls.Add(this.UtilityTab);
            this.TabControl.Controls.Add(this.Settings);
            this.TabControl.Controls.Add(this.ProgramInfo);
            this.TabControl.Location = new System.Drawing.Point(10, 14);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            this.TabControl.Size = new System.Drawing.Size(434, 540);
            this.TabControl.TabIndex = 3;
            // 
            // AudioTab
            // 
            this.AudioTab.BackColor = System.Drawing.Color.Black;
            this.AudioTab.Controls.Add(this.BuddyCreateMP3CD);
            this.AudioTab.Controls.Add(this.BuddyRipAudioCD);
            this.AudioTab.Controls.Add(this.BuddyCreateAudio);
            this.AudioTab.Controls.Add(this.CreateMp3CDTask);
            this.AudioTab.Controls.Add(this.RipMusicTask);
            this.AudioTab.Controls.Add(this.CreateMusicCDTask);
            this.AudioTab.Location = new System.Drawing.Point(4, 22);
            this.AudioTab.Name = "AudioTab";
            this.AudioTab.Padding = new System.Windows.Forms.Padding(3);
            this.AudioTab.Size = new System.Drawing.Size(426, 514);
            this.AudioTab.TabIndex = 7;
            this.AudioTab.Text = "Audio";
            // 
            // BuddyCreateMP3CD
            // 
            this.BuddyCreateMP3CD.AutoSize = true;
            this.BuddyCreateMP3CD.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyCreateMP3CD.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyCreateMP3CD.Location = new System.Drawing.Point(114, 126);
            this.BuddyCreateMP3CD.Name = "BuddyCreateMP3CD";
            this.BuddyCreateMP3CD.Size = new System.Drawing.Size(143, 23);
            this.BuddyCreateMP3CD.TabIndex = 5;
            this.BuddyCreateMP3CD.Text = "Create MP3 Disk";
            // 
            // BuddyRipAudioCD
            // 
            this.BuddyRipAudioCD.AutoSize = true;
            this.BuddyRipAudioCD.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyRipAudioCD.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyRipAudioCD.Location = new System.Drawing.Point(114, 76);
            this.BuddyRipAudioCD.Name = "BuddyRipAudioCD";
            this.BuddyRipAudioCD.Size = new System.Drawing.Size(110, 23);
            this.BuddyRipAudioCD.TabIndex = 4;
            this.BuddyRipAudioCD.Text = "Rip Audio CD";
            // 
            // BuddyCreateAudio
            // 
            this.BuddyCreateAudio.AutoSize = true;
            this.BuddyCreateAudio.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyCreateAudio.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyCreateAudio.Location = new System.Drawing.Point(114, 26);
            this.BuddyCreateAudio.Name = "BuddyCreateAudio";
            this.BuddyCreateAudio.Size = new System.Drawing.Size(140, 23);
            this.BuddyCreateAudio.TabIndex = 3;
            this.BuddyCreateAudio.Text = "Create Audio CD";
            // 
            // CreateMp3CDTask
            // 
            this.CreateMp3CDTask.BuddyControl = this.BuddyCreateMP3CD;
            this.CreateMp3CDTask.DescriptionText = "CreateMp3Disk";
            this.CreateMp3CDTask.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CDDisabled));
            this.CreateMp3CDTask.DrawInColor = false;
            this.CreateMp3CDTask.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMp3CD));
            this.CreateMp3CDTask.Location = new System.Drawing.Point(22, 122);
            this.CreateMp3CDTask.Name = "CreateMp3CDTask";
            this.CreateMp3CDTask.Size = new System.Drawing.Size(69, 30);
            this.CreateMp3CDTask.TabIndex = 2;
            this.CreateMp3CDTask.Text = "CreateMp3Disk";
            this.CreateMp3CDTask.UseVisualStyleBackColor = true;
            this.CreateMp3CDTask.Click += new System.EventHandler(this.CreateMp3CDTask_Click);
            // 
            // RipMusicTask
            // 
            this.RipMusicTask.BuddyControl = this.BuddyRipAudioCD;
            this.RipMusicTask.DescriptionText = "RipAudioCD";
            this.RipMusicTask.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCDDisabled));
            this.RipMusicTask.DrawInColor = false;
            this.RipMusicTask.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.RipMusicCD));
            this.RipMusicTask.Location = new System.Drawing.Point(22, 72);
            this.RipMusicTask.Name = "RipMusicTask";
            this.RipMusicTask.Size = new System.Drawing.Size(69, 30);
            this.RipMusicTask.TabIndex = 1;
            this.RipMusicTask.Text = "RipAudioCD";
            this.RipMusicTask.UseVisualStyleBackColor = true;
            this.RipMusicTask.Click += new System.EventHandler(this.RipMusicTask_Click);
            // 
            // CreateMusicCDTask
            // 
            this.CreateMusicCDTask.BuddyControl = this.BuddyCreateAudio;
            this.CreateMusicCDTask.DescriptionText = "CreateAudioCD";
            this.CreateMusicCDTask.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCDDisabled));
            this.CreateMusicCDTask.DrawInColor = true;
            this.CreateMusicCDTask.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateMusicCD));
            this.CreateMusicCDTask.Location = new System.Drawing.Point(22, 22);
            this.CreateMusicCDTask.Name = "CreateMusicCDTask";
            this.CreateMusicCDTask.Size = new System.Drawing.Size(69, 30);
            this.CreateMusicCDTask.TabIndex = 0;
            this.CreateMusicCDTask.Text = "CreateAudioCD";
            this.CreateMusicCDTask.UseVisualStyleBackColor = true;
            this.CreateMusicCDTask.Click += new System.EventHandler(this.CreateMusicCDTask_Click);
            // 
            // Video
            // 
            this.Video.BackColor = System.Drawing.Color.Black;
            this.Video.Controls.Add(this.BuddyCreateVideoDVD);
            this.Video.Controls.Add(this.CreateVideoDVD);
            this.Video.Controls.Add(this.BuddyCreateVideoVCD);
            this.Video.Controls.Add(this.CreateVideoVCD);
            this.Video.Location = new System.Drawing.Point(4, 22);
            this.Video.Name = "Video";
            this.Video.Padding = new System.Windows.Forms.Padding(3);
            this.Video.Size = new System.Drawing.Size(426, 514);
            this.Video.TabIndex = 8;
            this.Video.Text = "Video";
            // 
            // BuddyCreateVideoDVD
            // 
            this.BuddyCreateVideoDVD.AutoSize = true;
            this.BuddyCreateVideoDVD.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyCreateVideoDVD.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyCreateVideoDVD.Location = new System.Drawing.Point(114, 76);
            this.BuddyCreateVideoDVD.Name = "BuddyCreateVideoDVD";
            this.BuddyCreateVideoDVD.Size = new System.Drawing.Size(153, 23);
            this.BuddyCreateVideoDVD.TabIndex = 7;
            this.BuddyCreateVideoDVD.Text = "Create Video DVD";
            // 
            // CreateVideoDVD
            // 
            this.CreateVideoDVD.BuddyControl = this.BuddyCreateVideoDVD;
            this.CreateVideoDVD.DescriptionText = "CreateVideoDVD";
            this.CreateVideoDVD.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateVideoDiskDisabled));
            this.CreateVideoDVD.DrawInColor = true;
            this.CreateVideoDVD.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateVideoDisk));
            this.CreateVideoDVD.Location = new System.Drawing.Point(22, 72);
            this.CreateVideoDVD.Name = "CreateVideoDVD";
            this.CreateVideoDVD.Size = new System.Drawing.Size(69, 30);
            this.CreateVideoDVD.TabIndex = 6;
            this.CreateVideoDVD.Text = "CreateVideoDVD";
            this.CreateVideoDVD.UseVisualStyleBackColor = true;
            this.CreateVideoDVD.Click += new System.EventHandler(this.CreateVideoDVD_Click);
            // 
            // BuddyCreateVideoVCD
            // 
            this.BuddyCreateVideoVCD.AutoSize = true;
            this.BuddyCreateVideoVCD.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyCreateVideoVCD.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyCreateVideoVCD.Location = new System.Drawing.Point(114, 26);
            this.BuddyCreateVideoVCD.Name = "BuddyCreateVideoVCD";
            this.BuddyCreateVideoVCD.Size = new System.Drawing.Size(151, 23);
            this.BuddyCreateVideoVCD.TabIndex = 5;
            this.BuddyCreateVideoVCD.Text = "Create Video VCD";
            // 
            // CreateVideoVCD
            // 
            this.CreateVideoVCD.BuddyControl = this.BuddyCreateVideoVCD;
            this.CreateVideoVCD.DescriptionText = "CreateVideoVCD";
            this.CreateVideoVCD.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateVideoDiskDisabled));
            this.CreateVideoVCD.DrawInColor = true;
            this.CreateVideoVCD.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CreateVideoDisk));
            this.CreateVideoVCD.Location = new System.Drawing.Point(22, 22);
            this.CreateVideoVCD.Name = "CreateVideoVCD";
            this.CreateVideoVCD.Size = new System.Drawing.Size(69, 30);
            this.CreateVideoVCD.TabIndex = 4;
            this.CreateVideoVCD.Text = "CreateVideoVCD";
            this.CreateVideoVCD.UseVisualStyleBackColor = true;
            this.CreateVideoVCD.Click += new System.EventHandler(this.CreateVideoVCD_Click);
            // 
            // UtilityTab
            // 
            this.UtilityTab.BackColor = System.Drawing.Color.Black;
            this.UtilityTab.Controls.Add(this.BuddyDvdExplorer);
            this.UtilityTab.Controls.Add(this.DvdExplorer);
            this.UtilityTab.Controls.Add(this.BuddyDriveExplore);
            this.UtilityTab.Controls.Add(this.DriveExplorer);
            this.UtilityTab.Controls.Add(this.BuddyGetInfo);
            this.UtilityTab.Controls.Add(this.GetInfo);
            this.UtilityTab.Controls.Add(this.BuddyCopyDisk);
            this.UtilityTab.Controls.Add(this.CopyDiskButton);
            this.UtilityTab.Controls.Add(this.BuddyEraseDisk);
            this.UtilityTab.Controls.Add(this.EraseDiskTask);
            this.UtilityTab.Location = new System.Drawing.Point(4, 22);
            this.UtilityTab.Name = "UtilityTab";
            this.UtilityTab.Padding = new System.Windows.Forms.Padding(3);
            this.UtilityTab.Size = new System.Drawing.Size(426, 514);
            this.UtilityTab.TabIndex = 9;
            this.UtilityTab.Text = "Utilities";
            // 
            // BuddyDvdExplorer
            // 
            this.BuddyDvdExplorer.AutoSize = true;
            this.BuddyDvdExplorer.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyDvdExplorer.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyDvdExplorer.Location = new System.Drawing.Point(114, 234);
            this.BuddyDvdExplorer.Name = "BuddyDvdExplorer";
            this.BuddyDvdExplorer.Size = new System.Drawing.Size(109, 23);
            this.BuddyDvdExplorer.TabIndex = 13;
            this.BuddyDvdExplorer.Text = "Explore DVD";
            // 
            // DvdExplorer
            // 
            this.DvdExplorer.BuddyControl = this.BuddyDvdExplorer;
            this.DvdExplorer.DescriptionText = "DvdExplorer";
            this.DvdExplorer.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.DvdExploreDisabled));
            this.DvdExplorer.DrawInColor = false;
            this.DvdExplorer.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.DvdExplore));
            this.DvdExplorer.Location = new System.Drawing.Point(22, 232);
            this.DvdExplorer.Name = "DvdExplorer";
            this.DvdExplorer.Size = new System.Drawing.Size(69, 30);
            this.DvdExplorer.TabIndex = 12;
            this.DvdExplorer.Text = "y";
            this.DvdExplorer.UseVisualStyleBackColor = true;
            this.DvdExplorer.Click += new System.EventHandler(this.DvdExplorer_Click);
            // 
            // BuddyDriveExplore
            // 
            this.BuddyDriveExplore.AutoSize = true;
            this.BuddyDriveExplore.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyDriveExplore.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyDriveExplore.Location = new System.Drawing.Point(114, 178);
            this.BuddyDriveExplore.Name = "BuddyDriveExplore";
            this.BuddyDriveExplore.Size = new System.Drawing.Size(123, 23);
            this.BuddyDriveExplore.TabIndex = 11;
            this.BuddyDriveExplore.Text = "Drive Explorer";
            // 
            // DriveExplorer
            // 
            this.DriveExplorer.BuddyControl = this.BuddyDriveExplore;
            this.DriveExplorer.DescriptionText = "DriveExplorer";
            this.DriveExplorer.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.DriveExploreDisabled));
            this.DriveExplorer.DrawInColor = false;
            this.DriveExplorer.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.DriveExplore));
            this.DriveExplorer.Location = new System.Drawing.Point(22, 176);
            this.DriveExplorer.Name = "DriveExplorer";
            this.DriveExplorer.Size = new System.Drawing.Size(69, 30);
            this.DriveExplorer.TabIndex = 10;
            this.DriveExplorer.Text = "DriveExplore";
            this.DriveExplorer.UseVisualStyleBackColor = true;
            this.DriveExplorer.Click += new System.EventHandler(this.DriveExplorer_Click);
            // 
            // BuddyGetInfo
            // 
            this.BuddyGetInfo.AutoSize = true;
            this.BuddyGetInfo.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyGetInfo.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyGetInfo.Location = new System.Drawing.Point(114, 128);
            this.BuddyGetInfo.Name = "BuddyGetInfo";
            this.BuddyGetInfo.Size = new System.Drawing.Size(175, 23);
            this.BuddyGetInfo.TabIndex = 9;
            this.BuddyGetInfo.Text = "Get Disk Information";
            // 
            // GetInfo
            // 
            this.GetInfo.BuddyControl = this.BuddyGetInfo;
            this.GetInfo.DescriptionText = "GetInfo";
            this.GetInfo.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.GetInfoDisabled));
            this.GetInfo.DrawInColor = false;
            this.GetInfo.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.GetInfo));
            this.GetInfo.Location = new System.Drawing.Point(22, 124);
            this.GetInfo.Name = "GetInfo";
            this.GetInfo.Size = new System.Drawing.Size(69, 30);
            this.GetInfo.TabIndex = 8;
            this.GetInfo.Text = "GetInfo";
            this.GetInfo.UseVisualStyleBackColor = true;
            this.GetInfo.Click += new System.EventHandler(this.GetInfo_Click);
            // 
            // BuddyCopyDisk
            // 
            this.BuddyCopyDisk.AutoSize = true;
            this.BuddyCopyDisk.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyCopyDisk.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyCopyDisk.Location = new System.Drawing.Point(114, 76);
            this.BuddyCopyDisk.Name = "BuddyCopyDisk";
            this.BuddyCopyDisk.Size = new System.Drawing.Size(86, 23);
            this.BuddyCopyDisk.TabIndex = 7;
            this.BuddyCopyDisk.Text = "Copy Disk";
            // 
            // CopyDiskButton
            // 
            this.CopyDiskButton.BuddyControl = this.BuddyCopyDisk;
            this.CopyDiskButton.DescriptionText = "CopyDisk";
            this.CopyDiskButton.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.CopyDiskDisabled));
            this.CopyDiskButton.DrawInColor = false;
            this.CopyDiskButton.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.CopyDisk));
            this.CopyDiskButton.Location = new System.Drawing.Point(22, 72);
            this.CopyDiskButton.Name = "CopyDiskButton";
            this.CopyDiskButton.Size = new System.Drawing.Size(69, 30);
            this.CopyDiskButton.TabIndex = 6;
            this.CopyDiskButton.Text = "CopyDisk";
            this.CopyDiskButton.UseVisualStyleBackColor = true;
            this.CopyDiskButton.Click += new System.EventHandler(this.CopyDiskButton_Click);
            // 
            // BuddyEraseDisk
            // 
            this.BuddyEraseDisk.AutoSize = true;
            this.BuddyEraseDisk.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyEraseDisk.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyEraseDisk.Location = new System.Drawing.Point(114, 26);
            this.BuddyEraseDisk.Name = "BuddyEraseDisk";
            this.BuddyEraseDisk.Size = new System.Drawing.Size(157, 23);
            this.BuddyEraseDisk.TabIndex = 5;
            this.BuddyEraseDisk.Text = "Erase/Format Disk";
            // 
            // EraseDiskTask
            // 
            this.EraseDiskTask.BuddyControl = this.BuddyEraseDisk;
            this.EraseDiskTask.DescriptionText = "EraseDisk";
            this.EraseDiskTask.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.EraseDiskDisabled));
            this.EraseDiskTask.DrawInColor = false;
            this.EraseDiskTask.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.EraseDisk));
            this.EraseDiskTask.Location = new System.Drawing.Point(22, 22);
            this.EraseDiskTask.Name = "EraseDiskTask";
            this.EraseDiskTask.Size = new System.Drawing.Size(69, 30);
            this.EraseDiskTask.TabIndex = 4;
            this.EraseDiskTask.Text = "Erase";
            this.EraseDiskTask.UseVisualStyleBackColor = true;
            this.EraseDiskTask.Click += new System.EventHandler(this.EraseDiskTask_Click_1);
            // 
            // Settings
            // 
            this.Settings.BackColor = System.Drawing.Color.Black;
            this.Settings.Controls.Add(this.SetHelpFont);
            this.Settings.Controls.Add(this.SetHelpFontButton);
            this.Settings.Controls.Add(this.SetBarFont);
            this.Settings.Controls.Add(this.BarFontButton);
            this.Settings.Controls.Add(this.SetMainFont);
            this.Settings.Controls.Add(this.SetMainFontButton);
            this.Settings.Location = new System.Drawing.Point(4, 22);
            this.Settings.Name = "Settings";
            this.Settings.Padding = new System.Windows.Forms.Padding(3);
            this.Settings.Size = new System.Drawing.Size(426, 514);
            this.Settings.TabIndex = 11;
            this.Settings.Text = "Settings";
            // 
            // SetHelpFont
            // 
            this.SetHelpFont.AutoSize = true;
            this.SetHelpFont.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SetHelpFont.ForeColor = System.Drawing.Color.LightGray;
            this.SetHelpFont.Location = new System.Drawing.Point(98, 46);
            this.SetHelpFont.Name = "SetHelpFont";
            this.SetHelpFont.Size = new System.Drawing.Size(120, 23);
            this.SetHelpFont.TabIndex = 11;
            this.SetHelpFont.Text = "Set Help Font";
            // 
            // SetHelpFontButton
            // 
            this.SetHelpFontButton.BuddyControl = this.SetHelpFont;
            this.SetHelpFontButton.DescriptionText = "SetHelpFont";
            this.SetHelpFontButton.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.SetHelpFontDisabled));
            this.SetHelpFontButton.DrawInColor = false;
            this.SetHelpFontButton.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.SetHelpFont));
            this.SetHelpFontButton.Location = new System.Drawing.Point(6, 42);
            this.SetHelpFontButton.Name = "SetHelpFontButton";
            this.SetHelpFontButton.Size = new System.Drawing.Size(69, 30);
            this.SetHelpFontButton.TabIndex = 10;
            this.SetHelpFontButton.Text = "y";
            this.SetHelpFontButton.UseVisualStyleBackColor = true;
            this.SetHelpFontButton.Click += new System.EventHandler(this.SetHelpFontButton_Click);
            // 
            // SetBarFont
            // 
            this.SetBarFont.AutoSize = true;
            this.SetBarFont.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SetBarFont.ForeColor = System.Drawing.Color.LightGray;
            this.SetBarFont.Location = new System.Drawing.Point(98, 82);
            this.SetBarFont.Name = "SetBarFont";
            this.SetBarFont.Size = new System.Drawing.Size(113, 23);
            this.SetBarFont.TabIndex = 9;
            this.SetBarFont.Text = "Set Bar Font";
            // 
            // BarFontButton
            // 
            this.BarFontButton.BuddyControl = this.SetBarFont;
            this.BarFontButton.DescriptionText = "SetBarFont";
            this.BarFontButton.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.SetBarFontDisabled));
            this.BarFontButton.DrawInColor = false;
            this.BarFontButton.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.SetBarFont));
            this.BarFontButton.Location = new System.Drawing.Point(6, 78);
            this.BarFontButton.Name = "BarFontButton";
            this.BarFontButton.Size = new System.Drawing.Size(69, 30);
            this.BarFontButton.TabIndex = 8;
            this.BarFontButton.Text = "Erase";
            this.BarFontButton.UseVisualStyleBackColor = true;
            this.BarFontButton.Click += new System.EventHandler(this.BarFontButton_Click);
            // 
            // SetMainFont
            // 
            this.SetMainFont.AutoSize = true;
            this.SetMainFont.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SetMainFont.ForeColor = System.Drawing.Color.LightGray;
            this.SetMainFont.Location = new System.Drawing.Point(98, 10);
            this.SetMainFont.Name = "SetMainFont";
            this.SetMainFont.Size = new System.Drawing.Size(121, 23);
            this.SetMainFont.TabIndex = 7;
            this.SetMainFont.Text = "Set Main Font";
            // 
            // SetMainFontButton
            // 
            this.SetMainFontButton.BuddyControl = this.SetMainFont;
            this.SetMainFontButton.DescriptionText = "SetMainFont";
            this.SetMainFontButton.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.SetMainFontDisabled));
            this.SetMainFontButton.DrawInColor = false;
            this.SetMainFontButton.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.SetMainFont));
            this.SetMainFontButton.Location = new System.Drawing.Point(6, 6);
            this.SetMainFontButton.Name = "SetMainFontButton";
            this.SetMainFontButton.Size = new System.Drawing.Size(69, 30);
            this.SetMainFontButton.TabIndex = 6;
            this.SetMainFontButton.Text = "Erase";
            this.SetMainFontButton.UseVisualStyleBackColor = true;
            this.SetMainFontButton.Click += new System.EventHandler(this.SetMainFontButton_Click);
            // 
            // ProgramInfo
            // 
            this.ProgramInfo.BackColor = System.Drawing.Color.Black;
            this.ProgramInfo.Controls.Add(this.BuddyShowModules);
            this.ProgramInfo.Controls.Add(this.ShowModules);
            this.ProgramInfo.Location = new System.Drawing.Point(4, 22);
            this.ProgramInfo.Margin = new System.Windows.Forms.Padding(2);
            this.ProgramInfo.Name = "ProgramInfo";
            this.ProgramInfo.Padding = new System.Windows.Forms.Padding(2);
            this.ProgramInfo.Size = new System.Drawing.Size(426, 514);
            this.ProgramInfo.TabIndex = 10;
            this.ProgramInfo.Text = "Program Information";
            // 
            // BuddyShowModules
            // 
            this.BuddyShowModules.AutoSize = true;
            this.BuddyShowModules.Font = new System.Drawing.Font("Comic Sans MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BuddyShowModules.ForeColor = System.Drawing.Color.LightGray;
            this.BuddyShowModules.Location = new System.Drawing.Point(114, 26);
            this.BuddyShowModules.Name = "BuddyShowModules";
            this.BuddyShowModules.Size = new System.Drawing.Size(127, 23);
            this.BuddyShowModules.TabIndex = 7;
            this.BuddyShowModules.Text = "About ValvidorBurn";
            // 
            // ShowModules
            // 
            this.ShowModules.BuddyControl = this.BuddyShowModules;
            this.ShowModules.DescriptionText = "ShowModules";
            this.ShowModules.DisabledButtonImage = ((System.Drawing.Image)(ButtonImages.ShowModulesDisabled));
            this.ShowModules.DrawInColor = false;
            this.ShowModules.EnabledButtonImage = ((System.Drawing.Image)(ButtonImages.ShowModules));
            this.ShowModules.Location = new System.Drawing.Point(22, 22);
            this.ShowModules.Name = "ShowModules";
            this.ShowModules.Size = new System.Drawing.Size(69, 30);
            this.ShowModules.TabIndex = 6;
            this.ShowModules.Text = "Show Modules";
            this.ShowModules.UseVisualStyleBackColor = true;
            this.ShowModules.Click += new System.EventHandler(this.ShowModules_Click);
            // 
            // AuthorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 564);
            this.Controls.Add(this.HelpText);
            this.Controls.Add(this.TabControl);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(800, 600);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(602, 600);
            this.Name = "AuthorForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "CD/DVD Burner";
            this.DataTab.ResumeLayout(false);
            this.DataTab.PerformLayout();
            this.TabControl.ResumeLayout(false);
            this.AudioTab.ResumeLayout(false);
            this.AudioTab.PerformLayout();
            this.Video.ResumeLayout(false);
            this.Video.PerformLayout();
            this.UtilityTab.ResumeLayout(false);
            this.UtilityTab.PerformLayout();
            this.Settings.ResumeLayout(false);
            this.Settings.PerformLayout();
            this.ProgramInfo.ResumeLayout(false);
            this.ProgramInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
