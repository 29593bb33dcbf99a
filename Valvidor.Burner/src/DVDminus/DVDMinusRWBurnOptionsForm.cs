/*
 * Dialog for choosing the DVD-RW burn speed and whether to erase first. The constructor fills the
 * speed list, copies EraseFirst to the checkbox, then reads disk information. A blank disk
 * disables the erase checkbox, while an incomplete or finalized disk forces erase on and locks the
 * checkbox. If the read fails, both the speed list and the checkbox are disabled. The speed and
 * checkbox handlers write straight into the options object passed in, which Options returns.
 */
using System;



using Valvidor.Scsi;

using Valvidor.Logging;



namespace Valvidor.Burner.DVDminus 

{
    class DVDMinusRWBurnOptionsForm : BurnOptionsBaseForm

    {

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label SpeedLabel;

        private System.Windows.Forms.ComboBox SpeedComboBox;

        private System.Windows.Forms.Button MyOkButton;

        private System.Windows.Forms.Button MyCancelButton;

        private System.Windows.Forms.TextBox DiscInfo;

        private System.Windows.Forms.CheckBox EraseDisk;

        DVDMinusRWDiskBurnOptions m_options;



        public DVDMinusRWBurnOptionsForm(Drive drv, DVDMinusRWDiskBurnOptions opt)

            : base(drv)

        {

            m_options = opt;

            InitializeComponent();

            InitializeSpeedComboBox(SpeedComboBox, SpeedInfo.SpeedMediaType.DVD, m_options.Speed);

            // This runs after InitializeComponent has attached EraseDisk_CheckedChanged, so any
            // change to Checked here or below is copied into m_options.EraseFirst.
            EraseDisk.Checked = m_options.EraseFirst;

            DiskInformation di;

            if (m_drive.Device.ReadDiskInformation(out di) != Device.CommandStatus.Success)

            {

                DiscInfo.Text = "Error reading disk";

                SpeedComboBox.Enabled = false;

                EraseDisk.Enabled = false;

            }

            else

            {

                // A blank disk keeps whatever EraseFirst value the options carried, only locked.
                // Any status other than Empty or Incomplete, such as Complete, falls to the last
                // branch and is treated as needing an erase.
                if (di.DiskStatus == DiskInformation.DiskStatusType.Empty)

                {

                    EraseDisk.Enabled = false;

                    DiscInfo.Text = "This is blank DVD-RW disk.  It can be burned.";

                }

                else if (di.DiskStatus == DiskInformation.DiskStatusType.Incomplete)

                {

                    DiscInfo.Text = "This is an incomplete disk.  It must be erased to be burned again.";

                    // Setting Checked fires the handler, which sets EraseFirst to true, so the
                    // burn erases even when the stored option was false.
                    EraseDisk.Checked = true;

                    EraseDisk.Enabled = false;

                }

                else

                {

                    EraseDisk.Checked = true;

                    EraseDisk.Enabled = false;

                    DiscInfo.Text = "This is a finalized DVD-RW disk.  It must be erased to be burned again.";

                }

            }



        }



        public DVDMinusRWDiskBurnOptions Options

        {

            get { return m_options; }

        }



        private void SpeedComboBox_SelectedIndexChanged(object sender, EventArgs e)

        {

            m_options.Speed = (SpeedInfo)SpeedComboBox.SelectedItem;

        }



        /// <summary>
        /// These two handlers set IsMultiSession according to which handler fires, not from the
        /// state of the control that raised it.
        /// </summary>
        private void MultiSessionYes_CheckedChanged(object sender, EventArgs e)

        {

            m_options.IsMultiSession = true;

        }



        private void MultisessionNo_CheckedChanged(object sender, EventArgs e)

        {

            m_options.IsMultiSession = false;

        }



        private void EraseDisk_CheckedChanged(object sender, EventArgs e)

        {

            m_options.EraseFirst = EraseDisk.Checked;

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

            this.SpeedLabel = new System.Windows.Forms.Label();

            this.SpeedComboBox = new System.Windows.Forms.ComboBox();

            this.MyOkButton = new System.Windows.Forms.Button();

            this.MyCancelButton = new System.Windows.Forms.Button();

            this.DiscInfo = new System.Windows.Forms.TextBox();

            this.EraseDisk = new System.Windows.Forms.CheckBox();

            this.SuspendLayout();

            // 

            // SpeedLabel

            // 

            this.SpeedLabel.AutoSize = true;

            this.SpeedLabel.Location = new System.Drawing.Point(8, 69);

            this.SpeedLabel.Name = "SpeedLabel";

            this.SpeedLabel.Size = new System.Drawing.Size(41, 13);

            this.SpeedLabel.TabIndex = 0;

            this.SpeedLabel.Text = "Speed:";

            // 

            // SpeedComboBox

            // 

            this.SpeedComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

            this.SpeedComboBox.FormattingEnabled = true;

            this.SpeedComboBox.Location = new System.Drawing.Point(55, 66);

            this.SpeedComboBox.Name = "SpeedComboBox";

            this.SpeedComboBox.Size = new System.Drawing.Size(206, 21);

            this.SpeedComboBox.TabIndex = 1;

            this.SpeedComboBox.SelectedIndexChanged += new System.EventHandler(this.SpeedComboBox_SelectedIndexChanged);

            // 

            // MyOkButton

            // 

            this.MyOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;

            this.MyOkButton.Location = new System.Drawing.Point(289, 12);

            this.MyOkButton.Name = "MyOkButton";

            this.MyOkButton.Size = new System.Drawing.Size(75, 23);

            this.MyOkButton.TabIndex = 2;

            this.MyOkButton.Text = "OK";

            this.MyOkButton.UseVisualStyleBackColor = true;

            // 

            // MyCancelButton

            // 

            this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;

            this.MyCancelButton.Location = new System.Drawing.Point(289, 41);

            this.MyCancelButton.Name = "MyCancelButton";

            this.MyCancelButton.Size = new System.Drawing.Size(75, 23);

            this.MyCancelButton.TabIndex = 3;

            this.MyCancelButton.Text = "Cancel";

            this.MyCancelButton.UseVisualStyleBackColor = true;

            // 

            // DiscInfo

            // 

            this.DiscInfo.BackColor = System.Drawing.SystemColors.Control;

            this.DiscInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;

            this.DiscInfo.Location = new System.Drawing.Point(11, 11);

            this.DiscInfo.Margin = new System.Windows.Forms.Padding(2);

            this.DiscInfo.Multiline = true;

            this.DiscInfo.Name = "DiscInfo";

            this.DiscInfo.Size = new System.Drawing.Size(274, 50);

            this.DiscInfo.TabIndex = 11;

            // 

            // EraseDisk

            // 

            this.EraseDisk.AutoSize = true;

            this.EraseDisk.Location = new System.Drawing.Point(11, 93);

            this.EraseDisk.Name = "EraseDisk";

            this.EraseDisk.Size = new System.Drawing.Size(150, 17);

            this.EraseDisk.TabIndex = 12;

            this.EraseDisk.Text = "Erase Disk Before Burning";

            this.EraseDisk.UseVisualStyleBackColor = true;

            this.EraseDisk.CheckedChanged += new System.EventHandler(this.EraseDisk_CheckedChanged);

            // 

            // DVDMinusRWBurnOptionsForm

            // 

            this.AcceptButton = this.MyOkButton;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.CancelButton = this.MyCancelButton;

            this.ClientSize = new System.Drawing.Size(376, 122);

            this.Controls.Add(this.EraseDisk);

            this.Controls.Add(this.DiscInfo);

            this.Controls.Add(this.MyCancelButton);

            this.Controls.Add(this.MyOkButton);

            this.Controls.Add(this.SpeedComboBox);

            this.Controls.Add(this.SpeedLabel);

            this.Name = "DVDMinusRWBurnOptionsForm";

            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

            this.Text = "DVD-RW Burn Options";

            this.ResumeLayout(false);

            this.PerformLayout();

        }

    }

}
