using System;
using System.Windows.Forms;

namespace Valvidor.Burner
{
    /// <summary>
    /// The base of the media's burn options dialogs: it keeps the drive they are for and fills
    /// their speed boxes.
    /// </summary>
    public class BurnOptionsBaseForm : Form
    {
        protected Drive m_drive;

        public BurnOptionsBaseForm(Drive drv)
        {
            m_drive = drv;
        }

        /// <summary>
        /// Fills box with the drive's write speeds for the medium, fastest first, and selects
        /// current, which is added when the drive does not offer it.
        /// </summary>
        protected void InitializeSpeedComboBox(ComboBox box, SpeedInfo.SpeedMediaType type, SpeedInfo current)
        {
            box.Items.Clear();
            foreach (SpeedInfo si in m_drive.GetWriteSpeeds(type))
            {
                box.Items.Add(si);
            }
            if (current != null && !box.Items.Contains(current))
            {
                box.Items.Add(current);
            }
            box.SelectedItem = current;
        }
    }
}
