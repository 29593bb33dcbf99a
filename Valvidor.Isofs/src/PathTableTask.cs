using System.Collections.Generic;
using System.Text;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Writes the ISO 9660 or Joliet path table, in little-endian (L) or big-endian (M) order: one
    /// entry per directory, in the creator's path-table order, each naming its parent's entry.
    /// </summary>
    class PathTableTask : CreatorTask
    {
        #region local fields
        private DiskImageElement.NameType m_name_type;  // ISO9660 or Joliet
        private bool m_msb;                             // true for the M table
        private int m_table_size;                       // size of the table in bytes
        #endregion

        public PathTableTask(DiskImageElement.NameType type, bool msb)
        {
            m_name_type = type;
            m_msb = msb;
        }

        /// <summary>
        /// Size of the table in bytes, as the volume descriptor records it.
        /// </summary>
        public int TableSize
        {
            get { return m_table_size; }
        }

        public override bool UpdateLayout(DiskImageCreator creator, DiskInfo info)
        {
            m_table_size = 0;
            foreach (DiskImageDirectory dir in creator.GetDirectoryList(m_name_type))
            {
                m_table_size += dir.GetPathTableEntrySize(m_name_type);
            }
            info.CurrentBlock += (m_table_size + info.BlockSize - 1) / info.BlockSize;
            return true;
        }

        public override bool Write(DiskImageCreator creator, DiskInfo info, IsoWriteStream strm)
        {
            UpdatePercent(creator, info, strm);
            // Fetching the list numbers the directories in this name type's order.
            IList<DiskImageDirectory> dirs = creator.GetDirectoryList(m_name_type);
            Encoding e = CreatorTask.GetEncoding(m_name_type);
            DiskImageDirectory.DirectoryLocationType loc = NameTypeToDirLocationType(m_name_type);
            foreach (DiskImageDirectory dir in dirs)
            {
                byte[] name = dir.Parent == null ? new byte[1] : e.GetBytes(dir.GetName(m_name_type));
                ushort parent = dir.Parent == null ? (ushort)1 : dir.Parent.PathTableEntryNumber;
                strm.WriteUint8((byte)name.Length);
                strm.WriteUint8(0);
                if (m_msb)
                {
                    strm.WriteUint32MSB((int)dir.GetDirectoryLocation(loc).Location);
                    strm.WriteUint16MSB(parent);
                }
                else
                {
                    strm.WriteUint32LSB((int)dir.GetDirectoryLocation(loc).Location);
                    strm.WriteUint16LSB(parent);
                }
                strm.Write(name);
                if (name.Length % 2 == 1)
                {
                    strm.WriteUint8(0);
                }
            }
            strm.WriteZeros(BlockSize * info.BlockSize - m_table_size);
            return true;
        }
    }
}
