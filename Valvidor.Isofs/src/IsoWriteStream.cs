using System;
using System.IO;
using System.Text;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Writes the image file: the integer and date layouts of ISO 9660, strings, zeros and copies of
    /// whole files.
    /// </summary>
    class IsoWriteStream : IDisposable
    {
        #region local types
        public enum CopyFileStatus
        {
            FileJustRight,              // the file had the size recorded at layout
            FileNotFoundSentZeros,      // the file is gone, zeros were written in its place
            FileTooLongTruncated,       // the file grew, only the recorded size was copied
            FileTooShortPaddedZeros     // the file shrank, zeros fill up to the recorded size
        }
        #endregion

        #region local fields
        private Stream m_stream;
        private byte[] m_copy_buffer;
        #endregion

        public IsoWriteStream(Stream strm)
        {
            m_stream = strm;
        }

        public long Position
        {
            get { return m_stream.Position; }
        }

        public void Dispose()
        {
            m_stream.Dispose();
        }

        #region integers and dates
        public void WriteUint8(byte b)
        {
            m_stream.WriteByte(b);
        }

        public void WriteUint16LSB(ushort v)
        {
            m_stream.WriteByte((byte)v);
            m_stream.WriteByte((byte)(v >> 8));
        }

        public void WriteUint16MSB(ushort v)
        {
            m_stream.WriteByte((byte)(v >> 8));
            m_stream.WriteByte((byte)v);
        }

        /// <summary>
        /// Both-byte-order field: little-endian, then big-endian.
        /// </summary>
        public void WriteUint16Both(ushort v)
        {
            WriteUint16LSB(v);
            WriteUint16MSB(v);
        }

        public void WriteUint32LSB(int v)
        {
            WriteUint16LSB((ushort)v);
            WriteUint16LSB((ushort)(v >> 16));
        }

        public void WriteUint32MSB(int v)
        {
            WriteUint16MSB((ushort)(v >> 16));
            WriteUint16MSB((ushort)v);
        }

        public void WriteUint32Both(int v)
        {
            WriteUint32LSB(v);
            WriteUint32MSB(v);
        }

        /// <summary>
        /// The 7-byte date of a directory record: years since 1900, month, day, hour, minute,
        /// second, and the offset from GMT in 15 minute steps (0, as the time is written in UTC).
        /// </summary>
        public void WriteBinaryDateTime(DateTime dt)
        {
            DateTime u = dt.ToUniversalTime();
            WriteUint8((byte)(u.Year - 1900));
            WriteUint8((byte)u.Month);
            WriteUint8((byte)u.Day);
            WriteUint8((byte)u.Hour);
            WriteUint8((byte)u.Minute);
            WriteUint8((byte)u.Second);
            WriteUint8(0);
        }

        /// <summary>
        /// The 17-byte date of a volume descriptor: "YYYYMMDDHHMMSScc" in UTC and a zero offset;
        /// DateTime.MinValue gives the "not specified" form of zero digits.
        /// </summary>
        public void WriteAsciiDateTime(DateTime dt)
        {
            string s = "0000000000000000";
            if (dt != DateTime.MinValue)
            {
                s = dt.ToUniversalTime().ToString("yyyyMMddHHmmssff");
            }
            WriteString(Encoding.ASCII, s, 16);
            WriteUint8(0);
        }
        #endregion

        #region bytes and strings
        public void Write(byte[] data)
        {
            m_stream.Write(data, 0, data.Length);
        }

        public void WriteZeros(long count)
        {
            byte[] zeros = new byte[Math.Min(count, 65536)];
            while (count > 0)
            {
                int n = (int)Math.Min(count, zeros.Length);
                m_stream.Write(zeros, 0, n);
                count -= n;
            }
        }

        /// <summary>
        /// Writes exactly len bytes: the encoded string, cut or padded with encoded spaces.
        /// </summary>
        public void WriteString(Encoding e, string s, int len)
        {
            byte[] data = e.GetBytes(s);
            byte[] space = e.GetBytes(" ");
            byte[] field = new byte[len];
            for (int i = 0; i < len; i++)
            {
                field[i] = i < data.Length ? data[i] : space[(i - data.Length) % space.Length];
            }
            Write(field);
        }
        #endregion

        #region file copy
        public void StartFileCopy()
        {
            m_copy_buffer = new byte[1024 * 1024];
        }

        public void EndFileCopy()
        {
            m_copy_buffer = null;
        }

        /// <summary>
        /// Copies the first bytes of the file and pads with zeros up to padded bytes; the result
        /// tells whether the file still has the size it had when it was laid out.
        /// </summary>
        public CopyFileStatus CopyFile(string filename, long bytes, long padded)
        {
            CopyFileStatus status = CopyFileStatus.FileJustRight;
            long copied = 0;
            if (!File.Exists(filename))
            {
                status = CopyFileStatus.FileNotFoundSentZeros;
            }
            else
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    while (copied < bytes)
                    {
                        int n = fs.Read(m_copy_buffer, 0, (int)Math.Min(m_copy_buffer.Length, bytes - copied));
                        if (n == 0)
                        {
                            break;
                        }
                        m_stream.Write(m_copy_buffer, 0, n);
                        copied += n;
                    }
                    if (copied < bytes)
                    {
                        status = CopyFileStatus.FileTooShortPaddedZeros;
                    }
                    else if (fs.ReadByte() != -1)
                    {
                        status = CopyFileStatus.FileTooLongTruncated;
                    }
                }
            }
            WriteZeros(padded - copied);
            return status;
        }
        #endregion
    }
}
