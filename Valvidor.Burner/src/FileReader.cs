using System;
using System.IO;

using Valvidor.Utils;

namespace Valvidor.Burner
{
    /// <summary>
    /// Reads a file into the buffers of a WriteBufferPool, as many whole sectors a buffer as fit;
    /// the last sector is padded with zeros.
    /// </summary>
    public class FileReader
    {
        private WriteBufferPool m_pool;
        private OsFileReader m_reader;
        private string m_name;
        private long m_length;

        public FileReader(WriteBufferPool pool)
        {
            m_pool = pool;
        }

        public bool Open(string name)
        {
            m_reader = new OsFileReader();
            if (!m_reader.Open(name))
            {
                return false;
            }
            m_name = Path.GetFileName(name);
            m_length = new FileInfo(name).Length;
            return true;
        }

        /// <summary>
        /// Sends the whole file, in sectors of sectorSize bytes, to the disk from address lba on;
        /// false when a read fails.
        /// </summary>
        public bool ReadData(int sectorSize, long lba)
        {
            long sectors = (m_length + sectorSize - 1) / sectorSize;
            while (sectors > 0)
            {
                WriteBuffer w = m_pool.GetFreeBuffer();
                int n = (int)Math.Min(sectors, w.BufferSize / sectorSize);
                int actual;
                w.Zero();
                if (!m_reader.ReadData(w.BufferPtr, n * sectorSize, out actual))
                {
                    m_pool.ReturnBuffer(w);
                    return false;
                }
                w.DataSize = n;
                w.SectorSize = sectorSize;
                w.LogicalBlockAddress = lba;
                w.SourceString = m_name;
                m_pool.SendBufferToDevice(w);
                sectors -= n;
                lba += n;
            }
            return true;
        }

        public void Close()
        {
            if (m_reader != null)
            {
                m_reader.Close();
                m_reader = null;
            }
        }
    }
}
