/*
 * Asks for a folder. The text box starts with the folder passed in, and Browse replaces it only
 * when the folder browser closes with OK. OK or Cancel (also Enter or Esc) closes the dialog, and
 * then the caller reads TempDir.
 */
using System;
using System.Windows.Forms;

namespace Valvidor.CopyDisk
{
	/// <summary>
	/// Shows the folder that holds the temporary image of a copy, and lets the user type or
	/// browse for another; TempDir is the folder when the dialog closes with OK.
	/// </summary>
	public class TemporaryDirectoryForm : Form
	{
		private Label label1;
		private TextBox DirectoryName;
		private Button BrowseButton;
		private Button OKButton;
		private Button CancelButtonControl;

		public TemporaryDirectoryForm(string dir)
		{
			InitializeComponent();

			DirectoryName.Text = dir;
		}

		public string TempDir
		{
			get
			{
				// Returns the text exactly as typed; nothing here checks that it names an existing
				// folder.
				return DirectoryName.Text;
			}
		}

		private void BrowseButton_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();

			dlg.SelectedPath = DirectoryName.Text;
			dlg.Description = "Select the folder for temporary image files";

			if (dlg.ShowDialog() == DialogResult.OK)
			{
				DirectoryName.Text = dlg.SelectedPath;
			}
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.DirectoryName = new System.Windows.Forms.TextBox();
			this.BrowseButton = new System.Windows.Forms.Button();
			this.OKButton = new System.Windows.Forms.Button();
			this.CancelButtonControl = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(105, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Temporary Directory:";
			// 
			// DirectoryName
			// 
			this.DirectoryName.Location = new System.Drawing.Point(12, 34);
			this.DirectoryName.Name = "DirectoryName";
			this.DirectoryName.Size = new System.Drawing.Size(330, 20);
			this.DirectoryName.TabIndex = 1;
			// 
			// BrowseButton
			// 
			this.BrowseButton.Location = new System.Drawing.Point(348, 32);
			this.BrowseButton.Name = "BrowseButton";
			this.BrowseButton.Size = new System.Drawing.Size(75, 23);
			this.BrowseButton.TabIndex = 2;
			this.BrowseButton.Text = "Browse ...";
			this.BrowseButton.UseVisualStyleBackColor = true;
			this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// OKButton
			// 
			this.OKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKButton.Location = new System.Drawing.Point(267, 70);
			this.OKButton.Name = "OKButton";
			this.OKButton.Size = new System.Drawing.Size(75, 23);
			this.OKButton.TabIndex = 3;
			this.OKButton.Text = "OK";
			this.OKButton.UseVisualStyleBackColor = true;
			// 
			// CancelButtonControl
			// 
			this.CancelButtonControl.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelButtonControl.Location = new System.Drawing.Point(348, 70);
			this.CancelButtonControl.Name = "CancelButtonControl";
			this.CancelButtonControl.Size = new System.Drawing.Size(75, 23);
			this.CancelButtonControl.TabIndex = 4;
			this.CancelButtonControl.Text = "Cancel";
			this.CancelButtonControl.UseVisualStyleBackColor = true;
			// 
			// TemporaryDirectoryForm
			// 
			this.AcceptButton = this.OKButton;
			this.CancelButton = this.CancelButtonControl;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(435, 105);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.DirectoryName);
			this.Controls.Add(this.BrowseButton);
			this.Controls.Add(this.OKButton);
			this.Controls.Add(this.CancelButtonControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TemporaryDirectoryForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Temporary Directory";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
