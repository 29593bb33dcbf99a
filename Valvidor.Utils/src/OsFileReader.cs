using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvidor.Utils
{
    /// <summary>
    /// Reads a file into unmanaged buffers. Every call returns false on failure and keeps the
    /// operating system's error code in LastError.
    /// </summary>
    public class OsFileReader
    {
        public enum SeekType
        {
            ST_BEGIN
        }

        private FileStream m_stream;
        private byte[] m_buffer = new byte[0];
        private int m_last_error;

        public OsFileReader()
        {
        }

        public bool Open(string name)
        {
            Close();
            try
            {
                m_stream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.Read);
                return true;
            }
            catch (Exception ex)
            {
                m_last_error = OsError.FromException(ex);
                return false;
            }
        }

        public bool Seek(long pos, SeekType type)
        {
            try
            {
                m_stream.Seek(pos, SeekOrigin.Begin);
                return true;
            }
            catch (Exception ex)
            {
                m_last_error = OsError.FromException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reads up to requested bytes into buf; at the end of the file actual is 0 and the call
        /// still succeeds.
        /// </summary>
        public bool ReadData(IntPtr buf, int requested, out int actual)
        {
            actual = 0;
            try
            {
                if (m_buffer.Length < requested)
                {
                    m_buffer = new byte[requested];
                }
                while (actual < requested)
                {
                    int n = m_stream.Read(m_buffer, actual, requested - actual);
                    if (n == 0)
                    {
                        break;
                    }
                    actual += n;
                }
                Marshal.Copy(m_buffer, 0, buf, actual);
                return true;
            }
            catch (Exception ex)
            {
                m_last_error = OsError.FromException(ex);
                return false;
            }
        }

        public long Position
        {
            get { return m_stream.Position; }
        }

        /// <summary>
        /// The length of the open file in bytes.
        /// </summary>
        public long Length
        {
            get { return m_stream.Length; }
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
}
