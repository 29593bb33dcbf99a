/*
 * Dialog for choosing the DVD-RAM burn speed. The constructor fills the speed list from the drive
 * and the incoming options, then reads disk information to pick the message shown; if that read
 * fails, the speed list is disabled. Picking a speed writes it straight into the options object
 * that was passed in, which Options returns.
 */
using System;



using Valvidor.Scsi;



namespace Valvidor.Burner.DVDRam

{
    class DVDRamBurnOptionsForm : BurnOptionsBaseForm

    {

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label SpeedLabel;

        private System.Windows.Forms.ComboBox SpeedComboBox;

        private System.Windows.Forms.Button MyOkButton;

        private System.Windows.Forms.Button MyCancelButton;

        private System.Windows.Forms.TextBox DiscInfo;

        DVDRamDiskBurnOptions m_options;



        public DVDRamBurnOptionsForm(Drive drv, DVDRamDiskBurnOptions opt)

            : base(drv)

        {

            m_options = opt;

            InitializeComponent();

            InitializeSpeedComboBox(SpeedComboBox, SpeedInfo.SpeedMediaType.DVD, m_options.Speed);

            DiskInformation di;

            if (m_drive.Device.ReadDiskInformation(out di) != Device.CommandStatus.Success)

            {

                DiscInfo.Text = "Error reading disk information";

                SpeedComboBox.Enabled = false;

            }

            else

                DiscInfo.Text = "This disk will be written from the beginning, overwriting any existing information.";

        }



        public DVDRamDiskBurnOptions Options

        {

            get { return m_options; }

        }



        /// <summary>
        /// The selection is stored on the same object the caller passed to the constructor, so the
        /// caller's options change as soon as a speed is picked, even if the dialog is later
        /// cancelled.
        /// </summary>
        private void SpeedComboBox_SelectedIndexChanged(object sender, EventArgs e)

        {

            m_options.Speed = (SpeedInfo) SpeedComboBox.SelectedItem;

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

            this.SuspendLayout();

            // 

            // SpeedLabel

            // 

            this.SpeedLabel.AutoSize = true;

            this.SpeedLabel.Location = new System.Drawing.Point(12, 69);

            this.SpeedLabel.Name = "SpeedLabel";

            this.SpeedLabel.Size = new System.Drawing.Size(41, 13);

            this.SpeedLabel.TabIndex = 0;

            this.SpeedLabel.Text = "Speed:";

            // 

            // SpeedComboBox

            // 

            this.SpeedComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

            this.SpeedComboBox.FormattingEnabled = true;

            this.SpeedComboBox.Location = new System.Drawing.Point(61, 66);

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

            this.DiscInfo.Location = new System.Drawing.Point(10, 11);

            this.DiscInfo.Margin = new System.Windows.Forms.Padding(2);

            this.DiscInfo.Multiline = true;

            this.DiscInfo.Name = "DiscInfo";

            this.DiscInfo.Size = new System.Drawing.Size(274, 50);

            this.DiscInfo.TabIndex = 8;

            // 

            // DVDRamBurnOptionsForm

            // 

            this.AcceptButton = this.MyOkButton;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.CancelButton = this.MyCancelButton;

            this.ClientSize = new System.Drawing.Size(376, 119);

            this.Controls.Add(this.DiscInfo);

            this.Controls.Add(this.MyCancelButton);

            this.Controls.Add(this.MyOkButton);

            this.Controls.Add(this.SpeedComboBox);

            this.Controls.Add(this.SpeedLabel);

            this.Name = "DVDRamBurnOptionsForm";

            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

            this.Text = "DVD Ram Burn Options";

            this.ResumeLayout(false);

            this.PerformLayout();

        }

    }

}
