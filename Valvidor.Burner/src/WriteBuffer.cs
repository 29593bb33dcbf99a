using System;
using System.Runtime.InteropServices;

namespace Valvidor.Burner
{
    /// <summary>
    /// One buffer of a WriteBufferPool: a source fills it with whole sectors, says how many and
    /// where they go on the disk, and hands it to the pool, whose writer sends it to the drive in
    /// one WRITE command.
    /// </summary>
    public class WriteBuffer
    {
        private byte[] m_data;
        private GCHandle m_handle;
        private int m_data_size;
        private int m_sector_size;
        private long m_lba;
        private string m_source;

        internal WriteBuffer(int size)
        {
            m_data = new byte[size];
            m_handle = GCHandle.Alloc(m_data, GCHandleType.Pinned);
        }

        /// <summary>
        /// The size of the buffer in bytes.
        /// </summary>
        public int BufferSize
        {
            get { return m_data.Length; }
        }

        /// <summary>
        /// The buffer's memory, fixed for the buffer's life.
        /// </summary>
        public IntPtr BufferPtr
        {
            get { return m_handle.AddrOfPinnedObject(); }
        }

        /// <summary>
        /// The number of sectors the buffer holds.
        /// </summary>
        public int DataSize
        {
            get { return m_data_size; }
            set { m_data_size = value; }
        }

        /// <summary>
        /// The bytes of each sector: 2048 for data, 2352 for audio, 96 for CD-Text packs.
        /// </summary>
        public int SectorSize
        {
            get { return m_sector_size; }
            set { m_sector_size = value; }
        }

        /// <summary>
        /// The disk address of the first sector.
        /// </summary>
        public long LogicalBlockAddress
        {
            get { return m_lba; }
            set { m_lba = value; }
        }

        /// <summary>
        /// Names the source that filled the buffer, for the log.
        /// </summary>
        public string SourceString
        {
            get { return m_source; }
            set { m_source = value; }
        }

        /// <summary>
        /// Clears the whole buffer; the sources do so before they fill it, so a sector they fill
        /// only in part ends in zeros.
        /// </summary>
        public void Zero()
        {
            Array.Clear(m_data, 0, m_data.Length);
        }

        internal void Free()
        {
            if (m_handle.IsAllocated)
            {
                m_handle.Free();
            }
        }
    }
}
