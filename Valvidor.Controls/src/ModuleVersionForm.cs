using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Valvidor.Controls
{
    /// <summary>
    /// The About box: the program's version and each module loaded in the program with its
    /// version.
    /// </summary>
    public class ModuleVersionForm : Form
    {
        #region Private Members

        private Label VersionLabel;
        private ListView ModuleList;
        private Button OK;

        #endregion

        #region Constructor

        public ModuleVersionForm(string version)
        {
            Text = "About ValvidorBurn";
            ClientSize = new Size(520, 360);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;

            VersionLabel = new Label();
            VersionLabel.Text = "Version " + version;
            VersionLabel.Location = new Point(12, 12);
            VersionLabel.AutoSize = true;

            ModuleList = new ListView();
            ModuleList.View = View.Details;
            ModuleList.FullRowSelect = true;
            ModuleList.Location = new Point(12, 40);
            ModuleList.Size = new Size(496, 270);
            ModuleList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ModuleList.Columns.Add("Module", 240);
            ModuleList.Columns.Add("Version", 120);
            ModuleList.Columns.Add("Location", 400);
            ModuleList.Sorting = SortOrder.Ascending;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName name = asm.GetName();
                ListViewItem item = new ListViewItem(name.Name);
                item.SubItems.Add(name.Version.ToString());
                item.SubItems.Add(asm.IsDynamic ? "" : asm.Location);
                ModuleList.Items.Add(item);
            }

            OK = new Button();
            OK.Text = "OK";
            OK.Location = new Point(433, 322);
            OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            OK.DialogResult = DialogResult.OK;
            AcceptButton = OK;
            CancelButton = OK;

            Controls.Add(VersionLabel);
            Controls.Add(ModuleList);
            Controls.Add(OK);
        }

        #endregion
    }
}
