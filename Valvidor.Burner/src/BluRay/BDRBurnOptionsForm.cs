/*
 * Shows the state of the disk in the drive and lets the user set the speed, recording mode,
 * multi-session and spare areas of a BD-R burn. The constructor fills the controls from the given
 * options, then reads the disk information to choose which controls stay enabled. Each control's
 * change handler writes its value straight back into that same options object, which Options
 * returns.
 */
using System;
using System.Windows.Forms;

using Valvidor.Scsi;

namespace Valvidor.Burner.BluRay
{
    /// <summary>
    /// Dialog that picks the BD-R write speed, recording mode, multi-session and the spare areas
    /// of a blank disk. The recording mode and spares apply only to a blank disk.
    /// </summary>
    class BDRBurnOptionsForm : BurnOptionsBaseForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox DiscInfo;
        private System.Windows.Forms.Label SpeedLabel;
        private System.Windows.Forms.ComboBox SpeedComboBox;
        private System.Windows.Forms.Label BurnTypeLabel;
        private System.Windows.Forms.ComboBox BurnType;
        private System.Windows.Forms.CheckBox MultiSession;
        private System.Windows.Forms.CheckBox UseSpares;
        private System.Windows.Forms.Button MyOkButton;
        private System.Windows.Forms.Button MyCancelButton;
        /// <summary>
        /// The caller's own object, not a copy, so the handlers change it even when the dialog ends
        /// with Cancel.
        /// </summary>
        private BDRDiskBurnOptions m_options;

        public BDRBurnOptionsForm(Drive drv, BDRDiskBurnOptions opt)
            : base(drv)
        {
            m_options = opt;
            // Must come first: it creates the controls and attaches the change handlers, so the
            // assignments below also fire those handlers, which write the same values back into
            // m_options.
            InitializeComponent();

            InitializeSpeedComboBox(SpeedComboBox, SpeedInfo.SpeedMediaType.BD, m_options.Speed);
            BurnType.Items.Add(BDRDiskBurnOptions.BurnType.SequentialRecordingMode);
            BurnType.Items.Add(BDRDiskBurnOptions.BurnType.RandomRecordingMode);
            BurnType.SelectedItem = m_options.Type;
            MultiSession.Checked = m_options.IsMultiSession;
            UseSpares.Checked = m_options.UseSpares;

            DiskInformation di;
            // When the disk cannot be read, only the speed list is disabled; the other controls
            // keep their state.
            if (m_drive.Device.ReadDiskInformation(out di) != Device.CommandStatus.Success)
            {
                DiscInfo.Text = "Error reading disk";
                SpeedComboBox.Enabled = false;
            }
            else if (di.DiskStatus == DiskInformation.DiskStatusType.Empty)
            {
                DiscInfo.Text = "This is a blank BD-R disk.  It can be burned.";
            }
            else if (di.DiskStatus == DiskInformation.DiskStatusType.Incomplete)
            {
                // The recording mode and the spare areas were set when the disk was first burned.
                DiscInfo.Text = "This disk is still open.  Another session can be added to it.";
                BurnType.Enabled = false;
                UseSpares.Enabled = false;
            }
            else
            {
                // Any status other than Empty or Incomplete lands here; the speed list and
                // multi-session box stay enabled.
                DiscInfo.Text = "This disk has been finalized.  You cannot burn anything more to this disk.";
                BurnType.Enabled = false;
                UseSpares.Enabled = false;
            }
        }

        public BDRDiskBurnOptions Options
        {
            get { return m_options; }
        }

        private void SpeedComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_options.Speed = (SpeedInfo)SpeedComboBox.SelectedItem;
        }

        private void BurnType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The items are the boxed BurnType values added in the constructor, so this cast gets
            // one of the two back.
            m_options.Type = (BDRDiskBurnOptions.BurnType)BurnType.SelectedItem;
        }

        private void MultiSession_CheckedChanged(object sender, EventArgs e)
        {
            m_options.IsMultiSession = MultiSession.Checked;
        }

        private void UseSpares_CheckedChanged(object sender, EventArgs e)
        {
            m_options.UseSpares = UseSpares.Checked;
        }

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
            this.DiscInfo = new System.Windows.Forms.TextBox();
            this.SpeedLabel = new System.Windows.Forms.Label();
            this.SpeedComboBox = new System.Windows.Forms.ComboBox();
            this.BurnTypeLabel = new System.Windows.Forms.Label();
            this.BurnType = new System.Windows.Forms.ComboBox();
            this.MultiSession = new System.Windows.Forms.CheckBox();
            this.UseSpares = new System.Windows.Forms.CheckBox();
            this.MyOkButton = new System.Windows.Forms.Button();
            this.MyCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // DiscInfo
            // 
            this.DiscInfo.BackColor = System.Drawing.SystemColors.Control;
            this.DiscInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DiscInfo.Location = new System.Drawing.Point(11, 11);
            this.DiscInfo.Multiline = true;
            this.DiscInfo.Name = "DiscInfo";
            this.DiscInfo.Size = new System.Drawing.Size(274, 50);
            this.DiscInfo.TabIndex = 0;
            // 
            // SpeedLabel
            // 
            this.SpeedLabel.AutoSize = true;
            this.SpeedLabel.Location = new System.Drawing.Point(8, 69);
            this.SpeedLabel.Name = "SpeedLabel";
            this.SpeedLabel.Size = new System.Drawing.Size(41, 13);
            this.SpeedLabel.TabIndex = 1;
            this.SpeedLabel.Text = "Speed:";
            // 
            // SpeedComboBox
            // 
            this.SpeedComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SpeedComboBox.FormattingEnabled = true;
            this.SpeedComboBox.Location = new System.Drawing.Point(80, 66);
            this.SpeedComboBox.Name = "SpeedComboBox";
            this.SpeedComboBox.Size = new System.Drawing.Size(206, 21);
            this.SpeedComboBox.TabIndex = 2;
            this.SpeedComboBox.SelectedIndexChanged += new System.EventHandler(this.SpeedComboBox_SelectedIndexChanged);
            // 
            // BurnTypeLabel
            // 
            this.BurnTypeLabel.AutoSize = true;
            this.BurnTypeLabel.Location = new System.Drawing.Point(8, 96);
            this.BurnTypeLabel.Name = "BurnTypeLabel";
            this.BurnTypeLabel.Size = new System.Drawing.Size(66, 13);
            this.BurnTypeLabel.TabIndex = 3;
            this.BurnTypeLabel.Text = "Recording:";
            // 
            // BurnType
            // 
            this.BurnType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BurnType.FormattingEnabled = true;
            this.BurnType.Location = new System.Drawing.Point(80, 93);
            this.BurnType.Name = "BurnType";
            this.BurnType.Size = new System.Drawing.Size(206, 21);
            this.BurnType.TabIndex = 4;
            this.BurnType.SelectedIndexChanged += new System.EventHandler(this.BurnType_SelectedIndexChanged);
            // 
            // MultiSession
            // 
            this.MultiSession.AutoSize = true;
            this.MultiSession.Location = new System.Drawing.Point(11, 122);
            this.MultiSession.Name = "MultiSession";
            this.MultiSession.Size = new System.Drawing.Size(180, 17);
            this.MultiSession.TabIndex = 5;
            this.MultiSession.Text = "Leave Disk Open (Multisession)";
            this.MultiSession.UseVisualStyleBackColor = true;
            this.MultiSession.CheckedChanged += new System.EventHandler(this.MultiSession_CheckedChanged);
            // 
            // UseSpares
            // 
            this.UseSpares.AutoSize = true;
            this.UseSpares.Location = new System.Drawing.Point(11, 145);
            this.UseSpares.Name = "UseSpares";
            this.UseSpares.Size = new System.Drawing.Size(180, 17);
            this.UseSpares.TabIndex = 6;
            this.UseSpares.Text = "Format With Spare Areas";
            this.UseSpares.UseVisualStyleBackColor = true;
            this.UseSpares.CheckedChanged += new System.EventHandler(this.UseSpares_CheckedChanged);
            // 
            // MyOkButton
            // 
            this.MyOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.MyOkButton.Location = new System.Drawing.Point(299, 12);
            this.MyOkButton.Name = "MyOkButton";
            this.MyOkButton.Size = new System.Drawing.Size(75, 23);
            this.MyOkButton.TabIndex = 7;
            this.MyOkButton.Text = "OK";
            this.MyOkButton.UseVisualStyleBackColor = true;
            // 
            // MyCancelButton
            // 
            this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.MyCancelButton.Location = new System.Drawing.Point(299, 41);
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Size = new System.Drawing.Size(75, 23);
            this.MyCancelButton.TabIndex = 8;
            this.MyCancelButton.Text = "Cancel";
            this.MyCancelButton.UseVisualStyleBackColor = true;
            // 
            // BDRBurnOptionsForm
            // 
            this.AcceptButton = this.MyOkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.MyCancelButton;
            this.ClientSize = new System.Drawing.Size(386, 174);
            this.Controls.Add(this.UseSpares);
            this.Controls.Add(this.MultiSession);
            this.Controls.Add(this.BurnType);
            this.Controls.Add(this.BurnTypeLabel);
            this.Controls.Add(this.SpeedComboBox);
            this.Controls.Add(this.SpeedLabel);
            this.Controls.Add(this.DiscInfo);
            this.Controls.Add(this.MyCancelButton);
            this.Controls.Add(this.MyOkButton);
            this.Name = "BDRBurnOptionsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BD-R Burn Options";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
