using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvidor.Utils
{
    /// <summary>
    /// Writes a file from unmanaged buffers. Every call returns false on failure and keeps the
    /// operating system's error code in LastError.
    /// </summary>
    public class OsFileWriter
    {
        public enum OpenType
        {
            /// <summary>
            /// Creates the file, or truncates it when it exists.
            /// </summary>
            CreateNew
        }

        private FileStream m_stream;
        private byte[] m_buffer = new byte[0];
        private int m_last_error;

        public OsFileWriter()
        {
        }

        public bool Open(string name, OpenType type)
        {
            Close();
            try
            {
                m_stream = new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.Read);
                return true;
            }
            catch (Exception ex)
            {
                m_last_error = OsError.FromException(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes count bytes from buf at the current position.
        /// </summary>
        public bool WriteData(IntPtr buf, int count, out int written)
        {
            written = 0;
            try
            {
                if (m_buffer.Length < count)
                {
                    m_buffer = new byte[count];
                }
                Marshal.Copy(buf, m_buffer, 0, count);
                m_stream.Write(m_buffer, 0, count);
                written = count;
                return true;
            }
            catch (Exception ex)
            {
                m_last_error = OsError.FromException(ex);
                return false;
            }
        }

        public int LastError
        {
            get { return m_last_error; }
        }

        public void Close()
        {
            if (m_stream != null)
            {
                m_stream.Close();
                m_stream = null;
            }
        }
    }

    /// <summary>
    /// The operating system's error code that an I/O exception carries, e.g. 2 for a missing file.
    /// </summary>
    internal static class OsError
    {
        public static int FromException(Exception ex)
        {
            if (ex is FileNotFoundException)
            {
                return 2;
            }
            if (ex is DirectoryNotFoundException)
            {
                return 3;
            }
            if (ex is UnauthorizedAccessException)
            {
                return 5;
            }
            return ex.HResult & 0xFFFF;
        }
    }
}
