/*
 * Writes one 2048-byte volume descriptor block for either the ISO 9660 or the Joliet name type.
 * UpdateLayout only reserves the block. Write runs after every task has been laid out, so it can
 * read the finished image size, the path table addresses and the root directory location of its
 * name type.
 */
using System.Text;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Writes the ISO 9660 primary volume descriptor (type 1) or the Joliet supplementary volume
    /// descriptor (type 2, UCS-2 level 3), which name the volume, its size, the path tables and
    /// the root directory of their name type.
    /// </summary>
    class IsoVolumeDescriptorTask : CreatorTask
    {
        #region local fields
        private DiskImageElement.NameType m_name_type;
        /// <summary>
        /// The L table's address is written little-endian and the M table's big-endian, and only
        /// the L table's size is written.
        /// </summary>
        private PathTableTask m_ltable;
        private PathTableTask m_mtable;
        #endregion

        public IsoVolumeDescriptorTask(DiskImageElement.NameType type, PathTableTask ltable, PathTableTask mtable)
        {
            m_name_type = type;
            m_ltable = ltable;
            m_mtable = mtable;
        }

        public override bool UpdateLayout(DiskImageCreator creator, DiskInfo info)
        {
            // CreateImage sets BlockAddress before this call and derives BlockSize from the
            // change, so the block size is always 1.
            info.CurrentBlock += 1;
            return true;
        }

        public override bool Write(DiskImageCreator creator, DiskInfo info, IsoWriteStream strm)
        {
            UpdatePercent(creator, info, strm);
            bool joliet = m_name_type == DiskImageElement.NameType.Joliet;
            Encoding e = CreatorTask.GetEncoding(m_name_type);
            DiskImageDirectory root = creator.RootDirectory;
            ImageSettings settings = creator.Settings;

            // Descriptor type, the "CD001" standard identifier and version 1, followed by an
            // unused byte.
            strm.WriteUint8(joliet ? (byte)2 : (byte)1);
            strm.WriteString(Encoding.ASCII, "CD001", 5);
            strm.WriteUint8(1);
            strm.WriteUint8(0);
            strm.WriteString(e, "", 32);                                   // system identifier
            strm.WriteString(e, GetVolumeIdentifier(settings, joliet), 32);
            strm.WriteZeros(8);
            // Total blocks of the image, taken from the layout pass and cast to int for the
            // both-byte-order field.
            strm.WriteUint32Both((int)info.ImageSize);
            if (joliet)
            {
                strm.WriteString(Encoding.ASCII, "%/E", 3);
                strm.WriteZeros(29);
            }
            else
            {
                strm.WriteZeros(32);
            }
            strm.WriteUint16Both(1);                                        // volume set size
            strm.WriteUint16Both(1);                                        // volume sequence number
            strm.WriteUint16Both(info.BlockSize);
            strm.WriteUint32Both(m_ltable.TableSize);
            strm.WriteUint32LSB((int)m_ltable.BlockAddress);
            // The optional path table addresses are written as 0.
            strm.WriteUint32LSB(0);
            strm.WriteUint32MSB((int)m_mtable.BlockAddress);
            strm.WriteUint32MSB(0);

            // the 34-byte record of the root directory
            ExtentAd rootloc = root.GetDirectoryLocation(NameTypeToDirLocationType(m_name_type));
            // 34 bytes are 33 fixed bytes plus a 1-byte identifier. The fields are no extended
            // attributes, the extent, the date, flag 2 (directory), no interleave, volume 1, and
            // the identifier byte 0 that names the root.
            strm.WriteUint8(34);
            strm.WriteUint8(0);
            strm.WriteUint32Both((int)rootloc.Location);
            strm.WriteUint32Both((int)rootloc.Bytes);
            strm.WriteBinaryDateTime(settings.RootDirectoryCreateDateTime);
            strm.WriteUint8(2);
            strm.WriteUint8(0);
            strm.WriteUint8(0);
            strm.WriteUint16Both(1);
            strm.WriteUint8(1);
            strm.WriteUint8(0);

            strm.WriteString(e, "", 128);                                  // volume set identifier
            strm.WriteString(e, "", 128);                                  // publisher
            strm.WriteString(e, "", 128);                                  // data preparer
            strm.WriteString(e, "VALVIDOR ISOFS", 128);                    // application
            strm.WriteString(e, "", 37);                                   // copyright file
            strm.WriteString(e, "", 37);                                   // abstract file
            strm.WriteString(e, "", 37);                                   // bibliographic file
            // Both the creation and modification dates use the UDF creation time.
            strm.WriteAsciiDateTime(settings.UdfSettings.CreationDateTime);
            strm.WriteAsciiDateTime(settings.UdfSettings.CreationDateTime);
            strm.WriteAsciiDateTime(System.DateTime.MinValue);             // expiration
            strm.WriteAsciiDateTime(System.DateTime.MinValue);             // effective
            strm.WriteUint8(1);                                             // file structure version
            // Pads to the end of this descriptor's block and assumes the stream started at the
            // block's first byte. For example, with BlockAddress 16 and 2048-byte blocks, it
            // zero-fills up to byte 34816.
            strm.WriteZeros((BlockAddress + 1) * info.BlockSize - strm.Position);
            return true;
        }

        /// <summary>
        /// The ISO identifier is cut to 32 d-characters, the Joliet one to 16 characters.
        /// </summary>
        private string GetVolumeIdentifier(ImageSettings settings, bool joliet)
        {
            // For Joliet, the characters are kept as they are and cut to 16, filling the 32-byte
            // field as UCS-2. For ISO, the name is uppercased and anything outside A–Z and 0–9
            // becomes '_', so "My Disk" becomes "MY_DISK".
            string id = settings.ISO9660Settings.VolumeIdentifier;
            if (joliet)
            {
                return id.Length > 16 ? id.Substring(0, 16) : id;
            }
            string ret = "";
            foreach (char c in id.ToUpper())
            {
                ret += (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ? c : '_';
            }
            return ret.Length > 32 ? ret.Substring(0, 32) : ret;
        }
    }
}
