// Stand-in for the Windows device layer (CreateFile on \\.\X:, DeviceIoControl with
// IOCTL_SCSI_PASS_THROUGH_DIRECT, GetLastError, FormatMessage, the list of CD-ROM drives and the
// WM_DEVICECHANGE media notices). This machine has neither Windows nor an optical drive: each
// request goes to a simulated MMC drive (SimulatedDrive.cs), named by the VALVIDOR_DRIVES
// setting, and an eject that moves a tray raises MediaChanged.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Valvidor.Scsi
{
    /// <summary>
    /// A handle on one drive and the SCSI pass-through requests sent over it.
    /// </summary>
    public class WinDev : IDisposable
    {
        /// <summary>
        /// The data direction of a pass-through request (SCSI_IOCTL_DATA_OUT, _IN, _UNSPECIFIED).
        /// </summary>
        public enum DataDirection
        {
            Out = 0,
            In = 1,
            None = 2
        }

        /// <summary>
        /// What a media change notice says happened to the drive's medium.
        /// </summary>
        public enum MediaChangeType
        {
            Removed,
            Arrived
        }

        public const uint ErrorFileNotFound = 2;
        public const uint ErrorInvalidHandle = 6;
        public const uint ErrorInvalidParameter = 87;

        /// <summary>
        /// Raised on the thread that ejected, first Removed and then Arrived, when an eject
        /// moves a drive's tray to its next disc. Handlers must not block; a form hands the
        /// notice on to its own thread.
        /// </summary>
        public static event EventHandler<MediaChangeEventArgs> MediaChanged;

        private SimulatedDrive m_drive;
        private uint m_last_error;

        public WinDev()
        {
        }

        /// <summary>
        /// Opens the drive \\.\X: (or X:); false, with LastError set, when there is none.
        /// </summary>
        public bool Open(string name)
        {
            Close();
            string letter = name.StartsWith(@"\\.\") ? name.Substring(4) : name;
            m_drive = SimulatedDrive.Find(letter);
            if (m_drive == null)
            {
                m_last_error = ErrorFileNotFound;
                return false;
            }
            return true;
        }

        public void Close()
        {
            m_drive = null;
        }

        public void Dispose()
        {
            Close();
        }

        public uint LastError
        {
            get { return m_last_error; }
        }

        /// <summary>
        /// The most bytes the adapter moves in one request.
        /// </summary>
        public int MaximumTransferLength
        {
            get { return 65536; }
        }

        /// <summary>
        /// Sends one command block with its data buffer (size bytes at data) and returns the
        /// SCSI status and, for CHECK CONDITION, the sense data. False, with LastError set, when
        /// the request could not be sent.
        /// </summary>
        public bool SendPassThrough(byte[] cdb, DataDirection dir, IntPtr data, int size, byte[] sense, out byte status)
        {
            status = 0;
            if (m_drive == null)
            {
                m_last_error = ErrorInvalidHandle;
                return false;
            }
            if (size < 0 || (size > 0 && data == IntPtr.Zero) || size > MaximumTransferLength || (dir == DataDirection.None && size != 0))
            {
                m_last_error = ErrorInvalidParameter;
                return false;
            }
            byte[] buf = new byte[size];
            if (dir == DataDirection.Out && size > 0)
            {
                Marshal.Copy(data, buf, 0, size);
            }
            status = m_drive.Execute(cdb, buf, sense);
            if (dir == DataDirection.In && size > 0)
            {
                Marshal.Copy(buf, 0, data, size);
            }
            return true;
        }

        /// <summary>
        /// The drive letters (with colon, e.g. "E:") of the optical drives.
        /// </summary>
        public static IList<string> GetOpticalDrives()
        {
            return SimulatedDrive.Letters();
        }

        public static string Win32ErrorToString(uint code)
        {
            switch (code)
            {
                case 0:
                    return "The operation completed successfully.";
                case ErrorFileNotFound:
                    return "The system cannot find the file specified.";
                case ErrorInvalidHandle:
                    return "The handle is invalid.";
                case ErrorInvalidParameter:
                    return "The parameter is incorrect.";
            }
            return "Unknown error " + code.ToString();
        }

        internal static void RaiseMediaChanged(string letter, MediaChangeType change)
        {
            EventHandler<MediaChangeEventArgs> handler = MediaChanged;
            if (handler != null)
            {
                handler(null, new MediaChangeEventArgs(letter, change));
            }
        }
    }

    public class MediaChangeEventArgs : EventArgs
    {
        private string m_letter;
        private WinDev.MediaChangeType m_change;

        public MediaChangeEventArgs(string letter, WinDev.MediaChangeType change)
        {
            m_letter = letter;
            m_change = change;
        }

        /// <summary>
        /// The drive letter with its colon, as DeviceInfo.DeviceLetter gives it.
        /// </summary>
        public string DriveLetter
        {
            get { return m_letter; }
        }

        public WinDev.MediaChangeType Change
        {
            get { return m_change; }
        }
    }
}
