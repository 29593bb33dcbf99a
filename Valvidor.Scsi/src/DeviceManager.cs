using System;
using System.Collections.Generic;
using Valvidor.Logging;

namespace Valvidor.Scsi
{
    /// <summary>
    /// One optical drive the device layer reports.
    /// </summary>
    public class DeviceInfo
    {
        private string m_name;
        private string m_letter;
        private string m_model;

        public DeviceInfo(string name, string letter, string model)
        {
            m_name = name;
            m_letter = letter;
            m_model = model;
        }

        /// <summary>
        /// The name Device.Open takes, e.g. \\.\E:
        /// </summary>
        public string DeviceName
        {
            get { return m_name; }
        }

        /// <summary>
        /// The drive letter with its colon, e.g. E:
        /// </summary>
        public string DeviceLetter
        {
            get { return m_letter; }
        }

        /// <summary>
        /// Vendor and product from INQUIRY; empty when the drive did not answer.
        /// </summary>
        public string Model
        {
            get { return m_model; }
        }

        /// <summary>
        /// The text a drive list shows, e.g. "E: VALVIDOR SIMULATED MMC".
        /// </summary>
        public string DisplayName
        {
            get { return (m_model.Length == 0) ? m_letter : m_letter + " " + m_model; }
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Finds the optical drives of the machine.
    /// </summary>
    public class DeviceManager
    {
        private Logger m_logger;
        private List<DeviceInfo> m_devices = new List<DeviceInfo>();

        public DeviceManager(Logger l)
        {
            m_logger = l;
        }

        public IList<DeviceInfo> DevicesFound
        {
            get { return m_devices; }
        }

        /// <summary>
        /// Fills DevicesFound anew: each optical drive the device layer lists, with the model
        /// its INQUIRY reports.
        /// </summary>
        public void ScanForDevices()
        {
            m_devices.Clear();
            foreach (string letter in WinDev.GetOpticalDrives())
            {
                string name = @"\\.\" + letter;
                string model = String.Empty;
                using (Device dev = new Device(m_logger))
                {
                    InquiryData data;
                    if (dev.Open(name) && dev.Inquiry(out data) == Device.CommandStatus.Success)
                    {
                        model = (data.VendorIdentification + " " + data.ProductIdentification).Trim();
                    }
                }
                m_devices.Add(new DeviceInfo(name, letter, model));
                if (m_logger != null)
                {
                    m_logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 2, "found drive " + name + " " + model));
                }
            }
        }
    }
}
