using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valvidor.Scsi;

namespace Valvidor.Controls
{
    /// <summary>
    /// A drop-down list of the optical drives of a DeviceManager, led by an entry for an image
    /// file when IsImageIncluded. Opening the list raises BeginSelection; closing it raises
    /// SelectionChanged when another entry was chosen, else SelectionCanceled. A choice made with
    /// the keys while the list is closed raises SelectionChanged alone.
    /// </summary>
    public class DriveSelector : ComboBox
    {
        #region Private Members

        private const string ImageText = "Image File";

        private DeviceManager m_manager;
        private List<DeviceInfo> m_entries = new List<DeviceInfo>();
        private DeviceInfo m_image = new DeviceInfo(String.Empty, String.Empty, ImageText);
        private bool m_image_included;
        private bool m_image_selected;
        private bool m_quiet;
        private bool m_open;
        private int m_open_index;

        #endregion

        #region Events

        public event EventHandler<EventArgs> SelectionChanged;
        public event EventHandler<EventArgs> BeginSelection;
        public event EventHandler<EventArgs> SelectionCanceled;

        #endregion

        #region Constructor

        public DriveSelector()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The drives listed; setting it fills the list without raising events.
        /// </summary>
        public DeviceManager Manager
        {
            get { return m_manager; }
            set
            {
                m_manager = value;
                FillList();
            }
        }

        /// <summary>
        /// Whether the list leads with the image file entry.
        /// </summary>
        public bool IsImageIncluded
        {
            get { return m_image_included; }
            set
            {
                m_image_included = value;
                FillList();
            }
        }

        /// <summary>
        /// Whether the image file entry is the one selected; set, it is the one a filled list
        /// starts with (when the list has it).
        /// </summary>
        public bool IsImageSelected
        {
            get { return m_image_included && SelectedIndex == 0; }
            set
            {
                m_image_selected = value;
                FillList();
            }
        }

        /// <summary>
        /// The drive selected, an empty DeviceInfo for the image file entry, null for none.
        /// </summary>
        public DeviceInfo SelectedDevice
        {
            get { return (SelectedIndex < 0) ? null : m_entries[SelectedIndex]; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the list again from the drives of manager (Manager when null), after scanning
        /// for them anew when rescan is set.
        /// </summary>
        public void InitializeDeviceList(bool rescan, DeviceManager manager)
        {
            if (manager != null)
                m_manager = manager;
            if (rescan && m_manager != null)
                m_manager.ScanForDevices();
            FillList();
        }

        /// <summary>
        /// Selects the drive of letter ("E:"); when no drive has it the selection stays. Then
        /// raises SelectionChanged if an entry is selected, so the program reads the drive it
        /// starts with.
        /// </summary>
        public void SelectByDriveLetter(string letter)
        {
            for (int i = 0; i < m_entries.Count; i++)
            {
                if (m_entries[i] != m_image && String.Equals(m_entries[i].DeviceLetter, letter, StringComparison.OrdinalIgnoreCase))
                    SelectQuietly(i);
            }
            if (SelectedIndex >= 0)
                Raise(SelectionChanged);
        }

        #endregion

        #region Protected Methods

        protected override void OnDropDown(EventArgs e)
        {
            m_open = true;
            m_open_index = SelectedIndex;
            Raise(BeginSelection);
            base.OnDropDown(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            m_open = false;
            Raise((SelectedIndex != m_open_index) ? SelectionChanged : SelectionCanceled);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (!m_quiet && !m_open)
                Raise(SelectionChanged);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The image entry first when included, then the drives; the image entry is selected
        /// when IsImageSelected was set, else the first drive.
        /// </summary>
        private void FillList()
        {
            m_quiet = true;
            Items.Clear();
            m_entries.Clear();
            if (m_image_included)
            {
                m_entries.Add(m_image);
                Items.Add(ImageText);
            }
            if (m_manager != null)
            {
                foreach (DeviceInfo info in m_manager.DevicesFound)
                {
                    m_entries.Add(info);
                    Items.Add(info.DisplayName);
                }
            }
            m_quiet = false;
            if (m_entries.Count > 0)
                SelectQuietly((m_image_included && !m_image_selected && m_entries.Count > 1) ? 1 : 0);
        }

        private void SelectQuietly(int index)
        {
            m_quiet = true;
            SelectedIndex = index;
            m_quiet = false;
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
