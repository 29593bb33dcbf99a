/*
 * Hands out the task buttons' pictures, each read by name from the compiled resources embedded in
 * this assembly. One ResourceManager is shared by all properties and is made the first time any
 * property is read. Every property then asks that manager for the resource named exactly like
 * itself and casts the result to Bitmap, so the properties can be read in any order.
 */
using System.Drawing;
using System.Resources;

namespace Valvidor.Author {
    /// <summary>
    /// The task buttons' pictures, from ButtonImages.resx: each task in colour and, as
    /// ...Disabled, in grey.
    /// </summary>
    internal class ButtonImages {
        /// <summary>
        /// Null until ResourceManager is first read; after that the same manager serves every
        /// lookup.
        /// </summary>
        private static ResourceManager m_resource_manager;

        internal static ResourceManager ResourceManager {
            get {
                if (m_resource_manager == null) {
                    // The base name must match the namespace and file name the .resx is compiled
                    // under; if it does not, each GetObject call throws
                    // MissingManifestResourceException rather than returning null.
                    m_resource_manager = new ResourceManager("Valvidor.Author.ButtonImages", typeof(ButtonImages).Assembly);
                }
                return m_resource_manager;
            }
        }

        /// <summary>
        /// The key string repeats the property name; renaming one without the other, or renaming
        /// the picture in the .resx, makes GetObject return null, which the cast passes through as
        /// a null Bitmap.
        /// </summary>
        internal static Bitmap CopyDisk {
            get { return (Bitmap)ResourceManager.GetObject("CopyDisk"); }
        }

        /// <summary>
        /// The grey picture is a separate stored resource, read the same way; nothing here derives
        /// it from the colour one.
        /// </summary>
        internal static Bitmap CopyDiskDisabled {
            get { return (Bitmap)ResourceManager.GetObject("CopyDiskDisabled"); }
        }

        internal static Bitmap CreateDataCD {
            get { return (Bitmap)ResourceManager.GetObject("CreateDataCD"); }
        }

        internal static Bitmap CreateDataCDDisabled {
            get { return (Bitmap)ResourceManager.GetObject("CreateDataCDDisabled"); }
        }

        internal static Bitmap CreateIsoCD {
            get { return (Bitmap)ResourceManager.GetObject("CreateIsoCD"); }
        }

        internal static Bitmap CreateIsoCDDisabled {
            get { return (Bitmap)ResourceManager.GetObject("CreateIsoCDDisabled"); }
        }

        internal static Bitmap CreateMp3CD {
            get { return (Bitmap)ResourceManager.GetObject("CreateMp3CD"); }
        }

        internal static Bitmap CreateMp3CDDisabled {
            get { return (Bitmap)ResourceManager.GetObject("CreateMp3CDDisabled"); }
        }

        internal static Bitmap CreateMusicCD {
            get { return (Bitmap)ResourceManager.GetObject("CreateMusicCD"); }
        }

        internal static Bitmap CreateMusicCDDisabled {
            get { return (Bitmap)ResourceManager.GetObject("CreateMusicCDDisabled"); }
        }

        internal static Bitmap CreateVideoDisk {
            get { return (Bitmap)ResourceManager.GetObject("CreateVideoDisk"); }
        }

        internal static Bitmap CreateVideoDiskDisabled {
            get { return (Bitmap)ResourceManager.GetObject("CreateVideoDiskDisabled"); }
        }

        internal static Bitmap DriveExplore {
            get { return (Bitmap)ResourceManager.GetObject("DriveExplore"); }
        }

        internal static Bitmap DriveExploreDisabled {
            get { return (Bitmap)ResourceManager.GetObject("DriveExploreDisabled"); }
        }

        internal static Bitmap DvdExplore {
            get { return (Bitmap)ResourceManager.GetObject("DvdExplore"); }
        }

        internal static Bitmap DvdExploreDisabled {
            get { return (Bitmap)ResourceManager.GetObject("DvdExploreDisabled"); }
        }

        internal static Bitmap EraseDisk {
            get { return (Bitmap)ResourceManager.GetObject("EraseDisk"); }
        }

        internal static Bitmap EraseDiskDisabled {
            get { return (Bitmap)ResourceManager.GetObject("EraseDiskDisabled"); }
        }

        internal static Bitmap GetInfo {
            get { return (Bitmap)ResourceManager.GetObject("GetInfo"); }
        }

        internal static Bitmap GetInfoDisabled {
            get { return (Bitmap)ResourceManager.GetObject("GetInfoDisabled"); }
        }

        internal static Bitmap RipMusicCD {
            get { return (Bitmap)ResourceManager.GetObject("RipMusicCD"); }
        }

        internal static Bitmap RipMusicCDDisabled {
            get { return (Bitmap)ResourceManager.GetObject("RipMusicCDDisabled"); }
        }

        /// <summary>
        /// The font-setting tasks follow the same pair pattern; a resource under one of these names
        /// that is not a Bitmap makes the cast throw InvalidCastException.
        /// </summary>
        internal static Bitmap SetBarFont {
            get { return (Bitmap)ResourceManager.GetObject("SetBarFont"); }
        }

        internal static Bitmap SetBarFontDisabled {
            get { return (Bitmap)ResourceManager.GetObject("SetBarFontDisabled"); }
        }

        internal static Bitmap SetHelpFont {
            get { return (Bitmap)ResourceManager.GetObject("SetHelpFont"); }
        }

        internal static Bitmap SetHelpFontDisabled {
            get { return (Bitmap)ResourceManager.GetObject("SetHelpFontDisabled"); }
        }

        internal static Bitmap SetMainFont {
            get { return (Bitmap)ResourceManager.GetObject("SetMainFont"); }
        }

        internal static Bitmap SetMainFontDisabled {
            get { return (Bitmap)ResourceManager.GetObject("SetMainFontDisabled"); }
        }

        internal static Bitmap ShowModules {
            get { return (Bitmap)ResourceManager.GetObject("ShowModules"); }
        }

        /// <summary>
        /// Last of the pairs; adding a task means adding both its pictures to the .resx and a
        /// property for each here.
        /// </summary>
        internal static Bitmap ShowModulesDisabled {
            get { return (Bitmap)ResourceManager.GetObject("ShowModulesDisabled"); }
        }
    }
}
