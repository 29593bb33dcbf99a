using System;

using Valvidor.Burner;
using Valvidor.Logging;
using Valvidor.Utils;

namespace Valvidor.DiskImage
{
    /// <summary>
    /// An image file open for reading: its sectors in order from the start of the file, the
    /// last one padded with zeros.
    /// </summary>
    public class FileDiskContents : DiskContents
    {
        private OsFileReader m_reader;

        public FileDiskContents(Logger l, OsFileReader src)
            : base(l)
        {
            m_reader = src;
        }

        public override string Name
        {
            get { return "image file"; }
        }

        public override long SectorCount
        {
            get { return (m_reader.Length + SectorSize - 1) / SectorSize; }
        }

        protected override DiskOperationError Locate()
        {
            return null;
        }

        protected override DiskOperationError ReadSectors(long sector, int count, IntPtr buffer)
        {
            int actual;
            if (!m_reader.Seek(sector * SectorSize, OsFileReader.SeekType.ST_BEGIN) || !m_reader.ReadData(buffer, count * SectorSize, out actual))
            {
                return new DeviceIoctlError("ReadFile", (uint)m_reader.LastError);
            }
            return null;
        }
    }
}
