using System;
using System.Collections.Generic;
using System.Text;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Task class for recording and writing directory tasks
    /// </summary>
    class DirectoryTask : Valvidor.Isofs.CreatorTask
    {
        #region local fields
        private DiskImageElement.NameType m_name_type;  // type of directory being recorded
        private IList<DiskImageDirectory> m_dirlist;             // list of directories to record/update/write
        #endregion

        /// <summary>
        /// Constructor for directory task
        /// </summary>
        /// <param name="type">what type of directory is it going to be</param>
        public DirectoryTask(DiskImageElement.NameType type)
        {
            m_name_type = type;
            m_dirlist = new List<DiskImageDirectory>();
        }

        public override bool UpdateLayout(DiskImageCreator creator, DiskInfo info)
        {
            m_dirlist = creator.GetDirectoryList(m_name_type);
            foreach (DiskImageDirectory dir in m_dirlist)
            {
                // Directories are laid out back to back from the current block, in the order
                // returned by the creator.
                ExtentAd extent = new ExtentAd(info.CurrentBlock, dir.GetExtentSizeInBlocks(m_name_type) * 2048);
                switch (m_name_type)
                {
                    case DiskImageElement.NameType.ISO9660:
                        dir.SetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.ISO9660, extent);
                        break;
                    case DiskImageElement.NameType.Joliet:
                        dir.SetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.Joliet, extent);
                        break;
                }
                info.CurrentBlock += dir.GetExtentSizeInBlocks(m_name_type);
            }
            return true;
        }

        /// <summary>
        /// Writes a special directory record (. and .. files on the file system)
        /// </summary>
        /// <param name="creator">base iso fs class</param>
        /// <param name="name">name of the directory</param>
        /// <param name="loc">location of the directory</param>
        /// <param name="size">size of the directory (blocks)</param>
        /// <param name="strm">stream to write the directory to</param>
        /// <returns>true if written, false if failed</returns>
        private bool WriteSpecialDir(DiskImageCreator creator, byte name, long loc, long size, IsoWriteStream strm)
        {
            // A "." or ".." record is 34 bytes: the 33-byte header plus a one-byte identifier, 0
            // or 1.
            strm.WriteUint8(34);
            strm.WriteUint8(0);
            strm.WriteUint32Both((int)loc);
            strm.WriteUint32Both((int)(size * 2048));
            strm.WriteBinaryDateTime(creator.Settings.RootDirectoryCreateDateTime);
            // Flag 2 marks a directory.
            strm.WriteUint8(2);
            strm.WriteUint8(0);
            strm.WriteUint8(0);
            strm.WriteUint16Both(1);
            strm.WriteUint8(1);
            strm.WriteUint8(name);
            return true;
        }

        /// <summary>
        /// Writes a directory element (file or directory) into the directory record
        /// </summary>
        /// <param name="creator">base iso fs class</param>
        /// <param name="elem">element to write</param>
        /// <param name="strm">stream to write it to</param>
        /// <returns>true if written, false if failed</returns>
        private bool WriteOneElement(DiskImageCreator creator, DiskImageElement elem, IsoWriteStream strm)
        {
            /* calculate record size */
            byte rcdsize;
            Encoding e = CreatorTask.GetEncoding(m_name_type); 
            byte[] name = e.GetBytes(elem.GetName(m_name_type));
            // Stored in a byte, so a name of over 222 bytes would wrap the length.
            rcdsize = (byte) (33 + name.GetLength(0));
            // Makes the length even; this matches GetExtentSizeInBytes, which pads when the name
            // length is even.
            if (rcdsize % 2 != 0)
            {
                rcdsize++;
            }

            /* write data to the file */
            strm.WriteUint8(rcdsize);
            strm.WriteUint8(0);
            long loc;
            long len;
            if (elem is DiskImageDirectory)
            {
                DiskImageDirectory dir = (DiskImageDirectory)elem;
                loc = dir.GetDirectoryLocation(NameTypeToDirLocationType(m_name_type)).Location;
                len = dir.GetExtentSizeInBlocks(m_name_type) * 2048;
            }
            else if (elem is DiskImageFile)
            {
                DiskImageFile file = (DiskImageFile)elem;
                // Only the first data extent is recorded, and files must already have one stored
                // at index 0.
                loc = file.GetFileExtent(DiskImageFile.FileLocationType.DataLocation, 0).Location;
                len = file.FileSizeInBytes;
            }
            else
            {
                throw new Exception("Unknown IsoFsElement derived type - internal error");
            }
            strm.WriteUint32Both((int)loc);
            strm.WriteUint32Both((int)len);
            strm.WriteBinaryDateTime(creator.Settings.RootDirectoryCreateDateTime);
            
            if (elem is DiskImageDirectory)
            {
                strm.WriteUint8(2);
            }
            else
            {
                strm.WriteUint8(0);
            }
            strm.WriteUint8(0);
            strm.WriteUint8(0);
            strm.WriteUint16Both(1);
            strm.WriteUint8((byte)name.GetLength(0));
            strm.Write(name);
            // After the 33-byte header an even-length name leaves an odd offset, so one pad byte
            // restores word alignment.
            if (name.GetLength(0) % 2 == 0)
            {
                strm.WriteUint8(0);
            }
            return true;
        }

        /// <summary>
        /// Writes a single directory entry to stream
        /// </summary>
        /// <param name="creator">creator class</param>
        /// <param name="dir">directory to write</param>
        /// <param name="strm">stream to write directory info to</param>
        /// <returns>true if successful</returns>
        private bool WriteOneDirectoryEntry(DiskImageCreator creator, DiskImageDirectory dir, IsoWriteStream strm)
        {
            /* track bytes written */
            long start = strm.Position;

            /* write special directory records */
            DiskImageDirectory.DirectoryLocationType me = NameTypeToDirLocationType(m_name_type);
            Encoding e = CreatorTask.GetEncoding(m_name_type);
            if (WriteSpecialDir(creator, 0, dir.GetDirectoryLocation(me).Location, dir.GetExtentSizeInBlocks(m_name_type), strm) == false)
            {
                return false;
            }
            // The root's ".." points back to the root itself.
            if (dir.Parent == null)
            {
                if (WriteSpecialDir(creator, 1, dir.GetDirectoryLocation(me).Location, dir.GetExtentSizeInBlocks(m_name_type), strm) == false)
                {
                    return false;
                }
            }
            else
            {
                if (WriteSpecialDir(creator, 1, dir.Parent.GetDirectoryLocation(me).Location, dir.Parent.GetExtentSizeInBlocks(m_name_type), strm) == false)
                {
                    return false;
                }
            }

            /* write directory entries */
            foreach (DiskImageElement elem in dir)
            {
                /* check if we cross a block boundary and should insert pad bytes */
                int block = (int)(strm.Position / 2048);

                /* find out the file's length */
                byte[] name = e.GetBytes(elem.GetName(m_name_type));
                int rcdsize;
                rcdsize = 33 + name.GetLength(0);
                if (name.GetLength(0) % 2 == 0)
                {
                    rcdsize++;    /* words must start on a word boundary */
                }

                /* see if we need to pad this block */
                if ((strm.Position + rcdsize) / 2048 != block)
                {
                    /* yes - write pad bytes */
                    strm.WriteZeros(((block + 1) * 2048) - strm.Position);
                }

                /* write the file record */
                if (WriteOneElement(creator, elem, strm) == false)
                {
                    return false;
                }
            }

            /* size of directory in bytes */
            uint size = (uint)(strm.Position - start);

            /* pad to a block barrier with zero's */
            strm.WriteZeros((dir.GetExtentSizeInBlocks(m_name_type) * 2048) - size);
            return true;
        }

        public override bool Write(DiskImageCreator creator, DiskInfo info, IsoWriteStream strm)
        {
            UpdatePercent(creator, info, strm);
            // Writes in the same order UpdateLayout assigned, so stream positions line up with the
            // recorded locations.
            foreach (DiskImageDirectory dir in m_dirlist)
            {
                if (WriteOneDirectoryEntry(creator, dir, strm) == false)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
