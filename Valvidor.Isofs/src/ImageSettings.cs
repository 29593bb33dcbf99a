using System;

namespace Valvidor.Isofs
{
    /// <summary>
    /// What kind of image is made and how its names and volume identifiers look.
    /// </summary>
    [Serializable]
    public class ImageSettings
    {
        /// <summary>
        /// ISO9660 writes ISO 9660 with Joliet, UDFBridge adds the UDF volume and file structures to
        /// those, UDFOnly writes UDF alone (files of 2 GB and more are allowed only there).
        /// </summary>
        public enum ImageTypes
        {
            ISO9660,
            UDFBridge,
            UDFOnly
        }

        #region local fields
        private ImageTypes m_type;
        private bool m_dirty;
        public IsoJolietImageSettings ISO9660Settings;
        public UdfImageSettings UdfSettings;
        public DateTime RootDirectoryCreateDateTime;
        #endregion

        public ImageSettings()
        {
            m_type = ImageTypes.ISO9660;
            m_dirty = false;
            ISO9660Settings = new IsoJolietImageSettings();
            UdfSettings = new UdfImageSettings();
            RootDirectoryCreateDateTime = DateTime.Now;
        }

        #region public properties
        public ImageTypes ImageType
        {
            get { return m_type; }
            set
            {
                m_type = value;
                m_dirty = true;
            }
        }

        public bool IsDirty
        {
            get { return m_dirty; }
            set { m_dirty = value; }
        }

        /// <summary>
        /// True when the image holds ISO 9660 and Joliet directories.
        /// </summary>
        public bool IsISO9660
        {
            get { return m_type != ImageTypes.UDFOnly; }
        }

        /// <summary>
        /// True when the image holds the UDF structures.
        /// </summary>
        public bool IsUDF
        {
            get { return m_type != ImageTypes.ISO9660; }
        }
        #endregion
    }

    /// <summary>
    /// Name limits of the ISO 9660 names and the ISO and Joliet volume identifier; a limit of 0
    /// means no limit. The defaults are ISO 9660 level 1: 8.3 file names, 8-character directories.
    /// </summary>
    [Serializable]
    public class IsoJolietImageSettings
    {
        public bool ConvertCaseToUpper = true;
        public bool AllowNonISOChars = false;
        public int MaximumFileNameLength = 8;
        public int MaximumFileExtensionLength = 3;
        public int MaximumTotalNameLength = 0;
        public int MaximumDirectoryLength = 8;
        public string VolumeIdentifier = "CDROM";
    }

    /// <summary>
    /// The UDF volume identifier and the time recorded in the UDF descriptors.
    /// </summary>
    [Serializable]
    public class UdfImageSettings
    {
        public string VolumeIdentifier = "CDROM";
        public DateTime CreationDateTime = DateTime.Now;
    }
}
