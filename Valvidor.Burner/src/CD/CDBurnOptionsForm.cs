/*
 * Shows a dialog that edits a CDR_RWDiskBurnOptions object. The constructor loads the speed, burn
 * type and multisession settings from that object into the controls. It then reads disk
 * information from the drive to set the description text and to decide whether the erase checkbox
 * is shown and checked. Each control's change handler writes straight back into the same object,
 * which Options returns, so edits are kept whether the dialog ends with OK or Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvidor.Burner.CD
{
	internal class CDBurnOptionsForm :BurnOptionsBaseForm
	{
		private CDR_RWDiskBurnOptions m_options;

		public CDBurnOptionsForm(Drive drv, CDR_RWDiskBurnOptions opt)
			:base(drv)
		{
			m_options = opt;
			// InitializeComponent must run first, because the lines below set the controls it
			// creates. Since it also wires the handlers, setting SelectedItem or Checked here
			// fires them and writes the same value back into m_options.
			InitializeComponent();

			InitializeSpeedComboBox(SpeedComboBox, SpeedInfo.SpeedMediaType.CD, m_options.Speed);

			// Add entries to the burn type.  We currently only support SAO and TAO as burning methods.  The
			// able to not care option is purly for future expansion.
			BurnType.Items.Add(CDR_RWDiskBurnOptions.BurnType.DontCare);
			BurnType.Items.Add(CDR_RWDiskBurnOptions.BurnType.SessionAtOnce);
			BurnType.Items.Add(CDR_RWDiskBurnOptions.BurnType.TrackAtOnce);
			BurnType.SelectedItem = m_options.Type;

			if (m_options.IsMultiSession)
			{
				MultiSessionYes.Checked = true;
			}
			else
			{
				MultisessionNo.Checked = true;
			}


			// Get disk info and state some stuffs
			Valvidor.Scsi.DiskInformation info = new Valvidor.Scsi.DiskInformation();
			// If the disk can't be read, the description shows an error and the constructor stops
			// before the erase checkbox is hidden or seeded, leaving it as the designer created
			// it.
			if (m_drive.Device.ReadDiskInformation(out info) != Valvidor.Scsi.Device.CommandStatus.Success)
			{
				DescText.Text = "Error reading the disk in this drive";
				return;
			}

			EraseDisk.Visible = false;
			// The checkbox starts hidden and is shown below only for a CD-RW that already holds
			// data; on other media it stays hidden but still carries EraseFirst.
			EraseDisk.Checked = m_options.EraseFirst;

			if (m_drive.IsCDRW)
			{
				if (info.DiskStatus == Scsi.DiskInformation.DiskStatusType.Empty)
				{
					DescText.Text = "This is a blank CD-RW disk.";
				}
				else if (info.DiskStatus == Scsi.DiskInformation.DiskStatusType.Incomplete)
				{
					DescText.Text = "This is an incomplete CD-RW disk.  You can erase the disk to burn a completely new session to the disk";
					DescText.Text += ", or you can burn additonal sessions to the media.";
					EraseDisk.Visible = true;
				}
				else
				{
					DescText.Text = "This is a finalized CD-RW disk.  You must erase this disk to burn anything else to the media.";
					EraseDisk.Visible = true;
					// A finalized CD-RW takes no more data without erasing, so the box is forced
					// on, and its change handler then sets EraseFirst to true.
					EraseDisk.Checked = true;
				}
			}
			else
			{
				if (info.DiskStatus == Scsi.DiskInformation.DiskStatusType.Empty)
				{
					DescText.Text = "This disk is empty.  You can burn to this disk.";
				}
				else if (info.DiskStatus == Scsi.DiskInformation.DiskStatusType.Incomplete)
				{
					DescText.Text = "This disk is still open.  Additional sessions may be written to the disk.";
				}
				else
				{
					DescText.Text = "This disk has been finalized.  You cannot burn anything more to this disk.";
				}
			}
		}

		public CDR_RWDiskBurnOptions Options
		{
			get
			{
				return m_options;
			}
		}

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

		private void SpeedComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is cast to SpeedInfo, so the speed list must hold only SpeedInfo items.
			m_options.Speed = (SpeedInfo)SpeedComboBox.SelectedItem;
		}

		private void BurnType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The items are the BurnType enum values added in the constructor, so this unboxing
			// cast matches them.
			m_options.Type = (CDR_RWDiskBurnOptions.BurnType)(BurnType.SelectedItem);
		}

        #region disposal
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
			   components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SpeedLabel = new System.Windows.Forms.Label();
			this.SpeedComboBox = new System.Windows.Forms.ComboBox();
			this.MyOkButton = new System.Windows.Forms.Button();
			this.MyCancelButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.MultisessionNo = new System.Windows.Forms.RadioButton();
			this.MultiSessionYes = new System.Windows.Forms.RadioButton();
			this.EraseDisk = new System.Windows.Forms.CheckBox();
			this.DescText = new System.Windows.Forms.TextBox();
			this.BurnType = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// SpeedLabel
			// 
			this.SpeedLabel.AutoSize = true;
			this.SpeedLabel.Location = new System.Drawing.Point(9, 73);
			this.SpeedLabel.Name = "SpeedLabel";
			this.SpeedLabel.Size = new System.Drawing.Size(41, 13);
			this.SpeedLabel.TabIndex = 0;
			this.SpeedLabel.Text = "Speed:";
			// 
			// SpeedComboBox
			// 
			this.SpeedComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SpeedComboBox.FormattingEnabled = true;
			this.SpeedComboBox.Location = new System.Drawing.Point(56, 70);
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
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.MultisessionNo);
			this.groupBox1.Controls.Add(this.MultiSessionYes);
			this.groupBox1.Location = new System.Drawing.Point(12, 147);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(267, 72);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "MultiSession";
			// 
			// MultisessionNo
			// 
			this.MultisessionNo.AutoSize = true;
			this.MultisessionNo.Location = new System.Drawing.Point(7, 43);
			this.MultisessionNo.Name = "MultisessionNo";
			this.MultisessionNo.Size = new System.Drawing.Size(194, 17);
			this.MultisessionNo.TabIndex = 1;
			this.MultisessionNo.TabStop = true;
			this.MultisessionNo.Text = "Close disk for maximum compatibility";
			this.MultisessionNo.UseVisualStyleBackColor = true;
			this.MultisessionNo.CheckedChanged += new System.EventHandler(this.MultisessionNo_CheckedChanged);
			// 
			// MultiSessionYes
			// 
			this.MultiSessionYes.AutoSize = true;
			this.MultiSessionYes.Location = new System.Drawing.Point(7, 20);
			this.MultiSessionYes.Name = "MultiSessionYes";
			this.MultiSessionYes.Size = new System.Drawing.Size(188, 17);
			this.MultiSessionYes.TabIndex = 0;
			this.MultiSessionYes.TabStop = true;
			this.MultiSessionYes.Text = "Leave disk open for more sessions";
			this.MultiSessionYes.UseVisualStyleBackColor = true;
			this.MultiSessionYes.CheckedChanged += new System.EventHandler(this.MultiSessionYes_CheckedChanged);
			// 
			// EraseDisk
			// 
			this.EraseDisk.AutoSize = true;
			this.EraseDisk.Location = new System.Drawing.Point(12, 124);
			this.EraseDisk.Name = "EraseDisk";
			this.EraseDisk.Size = new System.Drawing.Size(150, 17);
			this.EraseDisk.TabIndex = 6;
			this.EraseDisk.Text = "Erase Disk Before Burning";
			this.EraseDisk.UseVisualStyleBackColor = true;
			this.EraseDisk.CheckedChanged += new System.EventHandler(this.EraseDisk_CheckedChanged);
			// 
			// DescText
			// 
			this.DescText.BackColor = System.Drawing.SystemColors.Control;
			this.DescText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.DescText.Location = new System.Drawing.Point(12, 12);
			this.DescText.Multiline = true;
			this.DescText.Name = "DescText";
			this.DescText.Size = new System.Drawing.Size(267, 52);
			this.DescText.TabIndex = 7;
			// 
			// BurnType
			// 
			this.BurnType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.BurnType.FormattingEnabled = true;
			this.BurnType.Location = new System.Drawing.Point(56, 97);
			this.BurnType.Name = "BurnType";
			this.BurnType.Size = new System.Drawing.Size(206, 21);
			this.BurnType.TabIndex = 8;
			this.BurnType.SelectedIndexChanged += new System.EventHandler(this.BurnType_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 100);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(31, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "Type";
			// 
			// CDBurnOptionsForm
			// 
			this.AcceptButton = this.MyOkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.MyCancelButton;
			this.ClientSize = new System.Drawing.Size(376, 227);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.BurnType);
			this.Controls.Add(this.DescText);
			this.Controls.Add(this.EraseDisk);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.MyCancelButton);
			this.Controls.Add(this.MyOkButton);
			this.Controls.Add(this.SpeedComboBox);
			this.Controls.Add(this.SpeedLabel);
			this.Name = "CDBurnOptionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CD Burn Options";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		// Member field declarations
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label SpeedLabel;
		private System.Windows.Forms.ComboBox SpeedComboBox;
		private System.Windows.Forms.Button MyOkButton;
		private System.Windows.Forms.Button MyCancelButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton MultisessionNo;
		private System.Windows.Forms.RadioButton MultiSessionYes;
		private System.Windows.Forms.CheckBox EraseDisk;
		private System.Windows.Forms.TextBox DescText;
		private System.Windows.Forms.ComboBox BurnType;
		private System.Windows.Forms.Label label1;
	}
}
