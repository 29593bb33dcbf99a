/*
 * Reads a DVD's video manager information from the VIDEO_TS folder under a base directory into a
 * shared DvdDisk, trying VIDEO_TS.BUP when reading VIDEO_TS.IFO returns false. The fixed 1024-byte
 * management table at the start of the file is parsed first, because its start-sector fields
 * locate the other two tables. Next come the part-of-title search table and the program chain unit
 * table, each read as one byte block and passed to its parser. Any short read or failed seek ends
 * the chain with false.
 */
using System.Collections.Generic;

using System.IO;

using Valvidor.DvdMaster;

namespace Valvidor.DvdReader
{
    public class Reader
    {
        private string m_base_dir;
        private DvdDisk m_disk;
        private IList<string> m_messages;
        /// <summary>
        /// 2048 bytes per sector, so a start sector of 3 becomes file offset 6144.
        /// </summary>
        private int BytesPerSector = (2 * 1024);
        public Reader(string dir, DvdDisk disk)
        {
            m_base_dir = dir;
            m_disk = disk;
        }

        /// <summary>
        /// True only if one of the two files yields all three tables; the message list is recreated
        /// on each call.
        /// </summary>
        public bool ReadDiskContents()
        {
            m_messages = new List<string>();
            m_messages.Add("Reading DVD from base directory '"+m_base_dir+"'");
            bool success = ReadVideoManager("VIDEO_TS.IFO");
            if (!success)
            {
                success = ReadVideoManager("VIDEO_TS.BUP");
                if (!success)
                {
                    return false;
                }
            }

            return true;
        }

        private bool ReadVideoManager(string filename)
        {
            string path = Path.Combine(m_base_dir, "VIDEO_TS");
            path = Path.Combine(path, filename);

            // The using block closes the stream on every return path, including early failures.
            using (FileStream ifsStrm = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                if (!ReadVideoManagerInfoManagement(ifsStrm))
                {
                    return false;
                }
                if (!ReadVideoManagerPartOfTitleSearch(ifsStrm))
                {
                    return false;
                }
                if (!ReadVideoManagerProgramChainUnits(ifsStrm))
                {
                    return false;
                }
                return true;
            }
        }

        private bool ReadVideoManagerProgramChainUnits(FileStream strm)
        {
            // A start sector of zero means the table is absent, which counts as success and leaves
            // the disk property unset.
            if (m_disk.VideoManagerInformationManagement.VmgmPgciUtStartSector == 0)
            {
                return true;
            }
            byte[] buf;
            long offset = m_disk.VideoManagerInformationManagement.VmgmPgciUtStartSector * BytesPerSector;
            // Bytes 4 to 7 of this table hold a big-endian end address, the offset of its last
            // byte; bytes 00 00 01 FF give 511, so 512 bytes are read.
            if (strm.Seek(offset + 4, System.IO.SeekOrigin.Begin) != offset + 4)
            {
                return false;
            }
            byte[] lenBytes = new byte[4];
            if (strm.Read(lenBytes, 0, 4) != 4)
            {
                return false;
            }
            long endAddress = ((long)lenBytes[0] << 24) | ((long)lenBytes[1] << 16) | ((long)lenBytes[2] << 8) | lenBytes[3];
            // Rejects a table that would run past the end of the file.
            if (endAddress + 1 > strm.Length - offset)
            {
                return false;
            }
            int len = (int)(endAddress + 1);

            // Seeks back so the buffer includes the header that the parser receives.
            if (strm.Seek(offset, SeekOrigin.Begin) != offset)
            {
                return false;
            }
            buf = new byte[len];
            if (strm.Read(buf, 0, len) != len)
            {
                return false;
            }
            m_disk.VideoManagerProgramChainUnits = new VMGM_PGCI_UT(buf);
            return true;
        }

        private bool ReadVideoManagerPartOfTitleSearch(FileStream strm)
        {
            if (m_disk.VideoManagerInformationManagement.VmgPttSrptStartSector == 0)
            {
                return true;
            }
            byte[] buf;
            long offset = m_disk.VideoManagerInformationManagement.VmgPttSrptStartSector * BytesPerSector;

            if (strm.Seek(offset, SeekOrigin.Begin) != offset)
            {
                return false;
            }

            // The unit count is a big-endian 16-bit value at the start of the table; ReadByte
            // returns -1 at end of file, which makes n negative.
            int n = strm.ReadByte() << 8 | strm.ReadByte();
            if (n < 0)
            {
                return false;
            }

            // The two ReadByte calls advanced the stream, so it returns to the table start.
            if (strm.Seek(offset, SeekOrigin.Begin) != offset)
            {
                return false;
            }

            // the first 8 bytes are part of the header, the subsequent ones make up the table
            int len = 8 + (n * 12);
            buf = new byte[len];
            if (strm.Read(buf, 0, len) != len)
            {
                return false;
            }
            m_disk.VideoManagerPartOfTitleSearch = new VMG_PTT_SRPT(buf);
            return true;
        }


        private bool ReadVideoManagerInfoManagement(FileStream strm)
        {
                // A file shorter than 1024 bytes fails here, before any start sector is known.
                byte[] buf = new byte[1024];
                if (strm.Seek(0, System.IO.SeekOrigin.Begin) != 0)
                {
                    return false;
                }
                if (strm.Read(buf, 0, 1024) != 1024)
                {
                    return false;
                }
                m_disk.VideoManagerInformationManagement = new VMGM_MAT(buf);
                return true;
            }
    }
}
