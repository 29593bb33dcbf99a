using System;
using System.IO;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Class for managing a file in an iso image
    /// </summary>
    [Serializable]
    public class DiskImageFile : DiskImageElement
    {
        #region local type
        // type of location for iso image file, used for recording and output
        public enum FileLocationType
        {
            DataLocation,           // values for iso9660 and joliet path table records
            UDFFileEntryLocation    // value for udf fileset descriptors
        }
        #endregion

        #region local constants
        /// <summary>
        /// ISO 9660 file-name d-characters plus the separators '.' and ';'.
        /// </summary>
        private const String ValidNameChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_.;";
        #endregion

        #region local fields
        private long m_file_size_in_bytes;      // size of the file
        #endregion

        #region constructors
        /// <summary>
        /// Constructor for iso image file - obtains name and size from file system
        /// </summary>
        /// <param name="settings">image settings</param>
        /// <param name="fsloc">file system location</param>
        public DiskImageFile(ImageSettings settings, String fsloc) : base(settings, fsloc)
        {
            // The size is read once at construction; later changes to the file on disk are not
            // seen.
            FileInfo info = new FileInfo(fsloc);
            m_file_size_in_bytes = info.Length;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Gets the file size in bytes
        /// </summary>
        public long FileSizeInBytes
        {
            get { return m_file_size_in_bytes; }
        }

        /// <summary>
        /// Gets the number of blocks in the image file (2048 bytes per block, and the file size is rounded up)
        /// </summary>
        public long FileSizeInBlocks
        {
            get
            {
                // Rounds up to whole 2048-byte sectors, e.g. 4097 bytes takes 3 blocks and 0 bytes
                // takes 0.
                long blocks = m_file_size_in_bytes / 2048;
                if (m_file_size_in_bytes % 2048 != 0)
                {
                    blocks++;
                }
                return blocks;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Sets the file location and size
        /// </summary>
        /// <param name="type">type of file location this is for</param>
        /// <param name="index">index for the location</param>
        /// <param name="extent">extent information</param>
        public void SetFileExtent(FileLocationType type, int index, ExtentAd extent)
        {
            SetExtent((int) type, index, extent);
        }

        /// <summary>
        /// Returns the number of extents
        /// </summary>
        /// <param name="type">type of location desired</param>
        /// <returns>number of extents</returns>
        public int GetFileExtentCount(FileLocationType type)
        {
            return GetExtentCount((int)type);
        }

        /// <summary>
        /// Returns the extent information about the file's location
        /// </summary>
        /// <param name="type">type of location desired</param>
        /// <param name="index">index number</param>
        /// <returns>information about the file data</returns>
        public ExtentAd GetFileExtent(FileLocationType type, int index)
        {
            return GetExtent((int)type, index);
        }
        #endregion

        #region public methods

        public override void UpdateSettings(ImageSettings settings)
        {
            UpdateMySettings(settings);
        }

        public override void PrintNode(Valvidor.Logging.Logger logger, Valvidor.Logging.UserMessage.Category c, int indent, bool recurse)
        {
            String print_out = "";
            for (int i = 0; i < indent; i++)
            {
                print_out += ' ';
            }
            print_out += GetName(NameType.Local);
            logger.LogMessage(new Valvidor.Logging.UserMessage(c, 0, print_out));
        }
        #endregion

        #region protected methods
        /// <summary>
        /// gets the ISO9660 name of the file
        /// </summary>
        /// <returns>ISO9660 name</returns>
        protected override String GetISO9660Name()
        {
            /* remove invalid ISO9660 names */
            String name = GetLocalName();
            // A ';' that survives the filter and mapping may be split off by ExtractVersion.
            name = RemoveIllegalCharacters(m_settings.ISO9660Settings, name, ValidNameChars);

            /* make sure the file does not begin with '.' */
            if (name[0] == '.')
            {
                name = '_' + name.Substring(1);
            }

            /* remove any double dot file extension delimiters and ';' annotations mid file name */
            name = MapChars(name, ";.", '_', false);

            /* extract file extension, name and version */
            string filename;
            string fileext;
            int fileversion;
            // After MapChars at most one '.' remains, so this splits at the real extension.
            int dot = name.IndexOf('.');
            if (dot == -1)
            {
                filename = name;
                fileext = "";
                filename = ExtractVersion(filename, out fileversion);
            }
            else
            {
                filename = name.Substring(0, dot);
                fileext = name.Substring(dot + 1);
                fileext = ExtractVersion(fileext, out fileversion);
            }

            /* check for max length etc. */
            if (CheckNameLength(m_settings.ISO9660Settings, NameType.ISO9660, ref filename, ref fileext, fileversion) == false)
            {
                // Throws NameConversionException, which GetName turns into "BAD_NAME_MAP".
                name = filename + "." + fileext + ";" + fileversion;
                throw new NameConversionException(name, NameType.ISO9660);
            }

            // Always adds '.' and ";version", even when there is no extension, e.g. "README.;1".
            return filename + "." + fileext + ";" + fileversion;
        }
        #endregion
    }
}
