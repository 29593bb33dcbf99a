using System;
using System.ComponentModel;
using System.Text;

namespace Valvidor.Isofs
{
    /// <summary>
    /// One piece of the image. The creator calls UpdateLayout on every task in a first pass, which
    /// moves the block counter past the blocks the task takes, then Write on every task in a second
    /// pass, which writes exactly those blocks.
    /// </summary>
    abstract class CreatorTask
    {
        #region local fields
        private long m_block_address;   // first block of the task
        private long m_block_size;      // number of blocks of the task
        /// <summary>
        /// Raised by tasks that report their own progress; the creator passes it on.
        /// </summary>
        public ProgressChangedEventHandler ProgressChanged;
        #endregion

        #region abstract interface
        public abstract bool UpdateLayout(DiskImageCreator creator, DiskInfo info);
        public abstract bool Write(DiskImageCreator creator, DiskInfo info, IsoWriteStream strm);
        #endregion

        #region public properties
        public long BlockAddress
        {
            get { return m_block_address; }
            set { m_block_address = value; }
        }

        public long BlockSize
        {
            get { return m_block_size; }
            set { m_block_size = value; }
        }
        #endregion

        #region helpers
        /// <summary>
        /// Tells the creator how far the write has come.
        /// </summary>
        protected void UpdatePercent(DiskImageCreator creator, DiskInfo info, IsoWriteStream strm)
        {
            creator.UpdatePercent(strm.Position / info.BlockSize, info.ImageSize);
        }

        /// <summary>
        /// ISO 9660 identifiers are one byte a character, Joliet ones UCS-2 big-endian.
        /// </summary>
        public static Encoding GetEncoding(DiskImageElement.NameType type)
        {
            if (type == DiskImageElement.NameType.ISO9660)
            {
                return Encoding.ASCII;
            }
            return Encoding.BigEndianUnicode;
        }

        public static DiskImageDirectory.DirectoryLocationType NameTypeToDirLocationType(DiskImageElement.NameType type)
        {
            switch (type)
            {
                case DiskImageElement.NameType.ISO9660:
                    return DiskImageDirectory.DirectoryLocationType.ISO9660;
                case DiskImageElement.NameType.Joliet:
                    return DiskImageDirectory.DirectoryLocationType.Joliet;
                case DiskImageElement.NameType.UDF:
                    return DiskImageDirectory.DirectoryLocationType.UdfFileEntry;
            }
            throw new ArgumentException("local names have no directory location");
        }
        #endregion
    }
}
