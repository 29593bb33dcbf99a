using System;
using System.IO;
using System.Collections.Generic;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Base class for any iso fs element
    /// </summary>
    [Serializable]
    public abstract class DiskImageElement
    {
        // name type used in disk images
        public enum NameType
        {
            Local,      // files as local file system knows them
            ISO9660,    // files as iso 9660 standard calls them
            Joliet,     // files as joliet standard call them
            UDF         // files as udf calls them
        }

        // internal fields
        private string m_fs_name;       // name on the filesystem
        private string m_filesystem_location;   // location on the file system
        /// <summary>
        /// Keyed by the integer value of a location-type enum; each key holds an array of extents
        /// indexed from 0.
        /// </summary>
        private IDictionary<int, ExtentAd[]> m_extent_location;  // more than one, in case we have multiple names
        protected ImageSettings m_settings;     // settings for the image
        private string m_iso_name;      // cached version of the iso9660 name
        private string m_joliet_name;   // cached version of the joliet name
        private string m_udf_name;      // cached version of the udf name
        public DiskImageDirectory Parent;       // element's parent

        /// <summary>
        /// Handlers are not serialized, so a deserialized element starts with no subscribers and no
        /// Tag.
        /// </summary>
        [NonSerialized]
        public EventHandler<NameChangeEventArgs> NameChangeEvent;
        [NonSerialized]
        public Object Tag;      // used for client app's storage - we don't touch it!

        #region abstract interface
        /// <summary>
        /// Called lazily by GetName and cached until UpdateMySettings clears the cache.
        /// </summary>
        protected abstract string GetISO9660Name();
        public abstract void PrintNode(Valvidor.Logging.Logger logger, Valvidor.Logging.UserMessage.Category c, int indent, bool recurse);
        public abstract void UpdateSettings(ImageSettings settings);
        #endregion

        #region constructors
        /// <summary>
        /// Constructor for iso image file element - obtains name and size from file system
        /// </summary>
        /// <param name="settings">image settings</param>
        /// <param name="fsloc">file system location</param>
        public DiskImageElement(ImageSettings settings, String fsloc)
        {
            // Parent stays null until a directory's Add sets it; a null Parent marks the root.
            Parent = null;
            m_filesystem_location = fsloc;
            // Empty means "not set", so GetLocalName falls back to the last segment of the
            // filesystem location.
            m_fs_name = String.Empty;
            m_settings = settings;

            // An empty cached name means "not computed yet"; GetName recomputes it on the next
            // request.
            m_iso_name = String.Empty;
            m_joliet_name = String.Empty;
            m_udf_name = String.Empty;

            m_extent_location = new Dictionary<int,ExtentAd[]>();
        }
        #endregion

        #region public properties
        /// <summary>
        /// Get/Set the local (i.e. filesystem) name of the file/directory
        /// </summary>
        public String LocalName
        {
            get { return m_fs_name; }
            set
            {
                m_fs_name = value;
                // the cached names were made from the old name
                m_iso_name = String.Empty;
                m_joliet_name = String.Empty;
                m_udf_name = String.Empty;
            }
        }

        /// <summary>
        /// Returns the file system's location
        /// </summary>
        public String FileSystemLocation
        {
            get { return m_filesystem_location; }
        }

        /// <summary>
        /// Returns the depth of the file
        /// </summary>
        public int Depth
        {
            // Root has depth 0 and each parent adds one; this walks the whole parent chain on
            // every call.
            get
            {
                if (Parent != null)
                {
                    return Parent.Depth + 1;
                }
                return 0;
            }
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Update the settings (all derived classes should all this)
        /// </summary>
        /// <param name="settings"></param>
        protected void UpdateMySettings(ImageSettings settings)
        {
            // Clearing the cached names forces them to be recomputed under the new settings, since
            // length and character rules may change.
            m_iso_name = String.Empty;
            m_joliet_name = String.Empty;
            m_udf_name = String.Empty;
            m_settings = settings;
        }

        /// <summary>
        /// Returns the local name of the element
        /// </summary>
        /// <returns>local name</returns>
        protected String GetLocalName()
        {
            // An explicit LocalName overrides the file name taken from the filesystem path, e.g.
            // "C:\\a\\b.txt" gives "b.txt".
            if (m_fs_name != String.Empty)
            {
                return m_fs_name;
            }
            return Path.GetFileName(m_filesystem_location);
        }

        /// <summary>
        /// Sets the extent location and size
        /// </summary>
        /// <param name="which">What type of name it is for</param>
        /// <param name="index">index</param>
        /// <param name="extent">extent information</param>
        protected void SetExtent(int which, int index, ExtentAd extent)
        {
            // Grows the array on demand, so writing index 3 first leaves indexes 0 to 2 holding
            // default ExtentAd values.
            ExtentAd[] list;

            /* try to find the list */
            if (!m_extent_location.TryGetValue(which, out list))
            {
                /* does not exist yet - make the list */
                list = new ExtentAd[0];
            }

            /* see if we can store this ad directly */
            if (index >= list.GetLength(0))
            {
                /* may need to grow the list */
                Array.Resize<ExtentAd>(ref list, index + 1);
            }

            /* store the info */
            list[index] = extent;

            /* make sure the extent is cached */
            m_extent_location[which] = list;
        }

        /// <summary>
        /// Returns the number of extents
        /// </summary>
        /// <param name="which">type of name the info is for</param>
        /// <returns>number of extents</returns>
        protected int GetExtentCount(int which)
        {
            /* default */
            int extents = 0;

            /* see if we find it in the list */
            ExtentAd[] list = null;
            // A missing key counts as zero extents, not as an error.
            if (m_extent_location.TryGetValue(which, out list))
            {
                /* found it */
                extents = list.GetLength(0);
            }

            /* return the number of extents */
            return extents;
        }

        /// <summary>
        /// Returns the extent information
        /// </summary>
        /// <param name="which">type of name the data is for</param>
        /// <param name="index">index</param>
        /// <returns>extent information</returns>
        protected ExtentAd GetExtent(int which, int index)
        {
            // Throws if no extent was stored for this type or the index is beyond the stored
            // array.
            ExtentAd[] list = null;
            m_extent_location.TryGetValue(which, out list);
            return list[index];
        }
        #endregion

        #region public methods
        public override string ToString()
        {
            return FileSystemLocation;
        }
        #endregion

        #region name and path handling methods
        /// <summary>
        /// Returns the path for the element depending on the type of path requested
        /// </summary>
        /// <param name="type">desired naming convention</param>
        /// <returns>path</returns>
        public String GetPath(NameType type)
        {
            // Builds the path from the root down, joining names with '/'; the root's own name
            // comes first.
            String path = "";
            if (Parent != null)
            {
                path = Parent.GetPath(type) + "/";
            }
            path += GetName(type);
            return path;
        }

        /// <summary>
        /// Helper to return name of the file in the base path if one has been set
        /// </summary>
        /// <param name="type">ISO9660 compliant type</param>
        /// <returns>file name or empty string</returns>
        public String GetNameIfSet(NameType type)
        {
            /* default */
            String name = String.Empty;

            // Unlike GetName, this never computes a name; an unmapped ISO, Joliet or UDF name
            // comes back empty, so lookups skip siblings not yet mapped.
            switch (type)
            {
                case NameType.Local:
                    name = GetLocalName();
                    break;
                case NameType.ISO9660:
                    name = m_iso_name;
                    break;
                case NameType.Joliet:
                    name = m_joliet_name;
                    break;
                case NameType.UDF:
                    name = m_udf_name;
                    break;
            }
            return name;
        }

        /// <summary>
        /// Gets a name for the file
        /// </summary>
        /// <param name="type">ISO9660 compliant type</param>
        /// <returns>file name</returns>
        public String GetName(NameType type)
        {
            /* default */
            String name = String.Empty;

            // Names are computed on first request and cached; the result depends on which siblings
            // already had their names mapped at that time.
            try
            {
                switch (type)
                {
                    case NameType.Local:
                        name = GetLocalName();
                        break;

                    case NameType.ISO9660:
                        /* ensure file name is ISO9660 compliant */
                        if (m_iso_name == String.Empty)
                        {
                            m_iso_name = GetISO9660Name();
                        }
                        name = m_iso_name;
                        break;

                    case NameType.Joliet:
                        if (m_joliet_name == String.Empty)
                        {
                            m_joliet_name = GetJolietName();
                        }
                        name = m_joliet_name;
                        break;

                    case NameType.UDF:
                        if (m_udf_name == String.Empty)
                        {
                            m_udf_name = GetLocalName();
                        }
                        name = m_udf_name;
                        break;
                }
            }
            catch (NameConversionException)
            {
                // A failed conversion is not cached, so the conversion is tried again on every
                // call.
                name = "BAD_NAME_MAP";
            }

            return name;
        }

        /// <summary>
        /// Removes any ISO invalid chars from the name
        /// </summary>
        /// <param name="settings">characteristics of the ISO fs being created</param>
        /// <param name="s">name to remove bad chars from</param>
        /// <param name="valid">the valid characters</param>
        /// <returns>string with bad chars removed</returns>
        protected String RemoveIllegalCharacters(IsoJolietImageSettings settings, String s, String valid)
        {
            /* default */
            String name = "";
            // Case conversion comes before filtering, so lowercase letters survive when the valid
            // set holds only uppercase.
            String use;

            /* see if we're converting case */
            if (settings.ConvertCaseToUpper == true)
            {
                /* convert */
                use = s.ToUpper();
            }
            else
            {
                /* use it as is */
                use = s;
            }

            /* see if we can include non-legal characters */
            if (settings.AllowNonISOChars == false)
            {
                /* nope - convert */
                char newc;
                // Each character outside the valid set becomes '_', so the output length always
                // equals the input length.
                foreach (char c in use)
                {
                    newc = c;
                    if (valid.IndexOf(c) == -1)
                    {
                        newc = '_';
                    }
                    name += newc;
                }
            }
            else
            {
                name = use;
            }
            return name;
        }

        /// <summary>
        /// Maps character invalid on the filesystem to something else
        /// </summary>
        /// <param name="name">current name</param>
        /// <param name="bad">string of characters to map</param>
        /// <param name="good">new character to map to</param>
        /// <param name="dolast">if false, do not map character if it's the last character of bad in name</param>
        /// <returns>mapped name</returns>
        protected String MapChars(String name, String bad, Char good, bool dolast)
        {
            /* default */
            String s = "";

            // With dolast false, only the last occurrence of each bad character is kept; for
            // "a.b.c" with ".;" it gives "a_b.c".
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (bad.IndexOf(c) != -1)
                {
                    /* found a bad character - see if this is the last one */
                    if (dolast == false)
                    {
                        // The check uses the last occurrence of this same character, so the last
                        // '.' and the last ';' are each kept on their own.
                        if (i == name.LastIndexOf(c))
                        {
                            /* special check - don't map the last character */
                            s += c;
                            continue;
                        }
                    }
                    s += good;
                }
                else
                {
                    s += c;
                }
            }
            return s;
        }

        /// <summary>
        /// Returns the name and the version number
        /// </summary>
        /// <param name="name">name to extract version from</param>
        /// <param name="version">version number</param>
        /// <returns>name</returns>
        protected String ExtractVersion(String name, out int version)
        {
            // The ";n" suffix is split off the returned string; with no ';', or a non-numeric
            // version, the version is 1.
            String s = name;

            /* get the version number first */
            int ver_delim = name.IndexOf(';');
            String vernum = ver_delim == -1 ? String.Empty : name.Substring(ver_delim + 1);
            if (!Int32.TryParse(vernum, out version))
            {
                version = 1;
            }
            if (ver_delim != -1)
            {
                s = name.Substring(0, ver_delim);
            }

            return s;
        }

        /// <summary>
        /// Shortens a name to a new place, replacing delta characters, with a delta number
        /// </summary>
        /// <param name="nametype">name of type directory name</param>
        /// <param name="name">current name</param>
        /// <param name="maxlen">maximum length for the name</param>
        /// <param name="replace">length of data to be replaced</param>
        /// <param name="result">resulting string</param>
        /// <returns>true if mapped, false if no unique name was found</returns>
        protected bool ShortenName(NameType nametype, String name, int maxlen, int replace, ref String result)
        {
            // Builds a format such as "D2", so the index is zero-padded to exactly replace digits.
            String s = "D" + replace.ToString();
            int candidates = 1;
            for (int i = 0; i < replace; i++)
            {
                candidates *= 10;
            }
            // The name must be at least maxlen - replace characters long, or Substring throws.
            String shortname = name.Substring(0, maxlen - replace);
            // Tries 10^replace candidates, e.g. replace 2 tries "ABCDEF00" through "ABCDEF99".
            for (int i = 0; i < candidates; i++)
            {
                result = shortname + i.ToString(s);
                // Only siblings whose names are already mapped are compared.
                if (Parent.Find(nametype, result, true) == null)
                {
                    /* found a unique name */
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Shortens the name to a unique name
        /// </summary>
        /// <param name="name">current name</param>
        /// <param name="maxlen">maximum length for the file name</param>
        /// <returns>new name</returns>
        protected String ShortenName(NameType nametype, String name, int maxlen)
        {
            String s = "";
            // Each step sacrifices one more trailing character: 10, then 100, then 1000
            // candidates.
            if (!ShortenName(nametype, name, maxlen, 1, ref s))
            {
                if (!ShortenName(nametype, name, maxlen, 2, ref s))
                {
                    if (!ShortenName(nametype, name, maxlen, 3, ref s))
                    {
                        throw new Exception("internal error - cannot map a directory name to an ISO valid value");
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Checks the name for name duplication in the parent directory.  If there is a 
        /// duplicate, creates a new name to avoid it.  Does not check length, and name must
        /// conform to name standards before being passed in.
        /// </summary>
        /// <param name="name">name to check (all char's must be valid)</param>
        /// <returns>new name to resolve duplication</returns>
        protected String CheckForDuplicateNames(NameType type, String name)
        {
            /* default */
            String s = String.Empty;

            /* look for an entry with the same name */
            /* note - directories probably need an extra byte to account for the way path table entries are created */
            if (Parent.Find(type, name, true) == null)
            {
                /* no name collision - everything is ok */
                return name;
            }

            /* try to create a unique name by changing the last some number of chars in the name */
            if (!ShortenName(type, name, name.Length, 1, ref s))
            {
                // Keeps the length unchanged by overwriting the last one, two or three characters
                // with digits.
                if (!ShortenName(type, name, name.Length, 2, ref s))
                {
                    if (!ShortenName(type, name, name.Length, 3, ref s))
                    {
                        throw new Exception("internal error - cannot mape a directory name to an ISO valid value");
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Checks for name conformance - if it doesn't conform, shortens it and returns false.
        /// Also checks for duplicates and shortens if there is a name collision.
        /// </summary>
        /// <param name="settings">make up of files</param>
        /// <param name="type">type of name (i.e. directory name, file name, both)</param>
        /// <param name="filename">name to check (shortenned on return if does not conform)</param>
        /// <param name="ext">extension (shortenned on return if does not conform)</param>
        /// <param name="ver">version number</param>
        /// <returns>true if name conformed, false if it did not</returns>
        protected bool CheckNameLength(IsoJolietImageSettings settings, NameType type, ref String filename, ref String ext, int ver)
        {
            // A limit of 0 means that limit is not checked.
            if (filename.Length <= settings.MaximumFileNameLength || settings.MaximumFileNameLength == 0)
            {
                if (ext.Length <= settings.MaximumFileExtensionLength || settings.MaximumFileExtensionLength == 0)
                {
                    if (filename.Length + ext.Length <= settings.MaximumTotalNameLength || settings.MaximumTotalNameLength == 0)
                    {
                        /* name is ok, unless another element of this directory has it */
                        if (Parent.Find(type, filename + "." + ext + ";" + ver.ToString(), true) == null)
                        {
                            return true;
                        }
                    }
                }
            }

            /* make name shortenned according to settings */
            if (ext.Length > settings.MaximumFileExtensionLength && settings.MaximumFileExtensionLength != 0)
            {
                ext = ext.Substring(0, settings.MaximumFileExtensionLength);
            }
            // Truncating by the per-name limit takes precedence over fitting name plus extension
            // into the total limit.
            if (filename.Length > settings.MaximumFileNameLength && settings.MaximumFileNameLength != 0)
            {
                filename = filename.Substring(0, settings.MaximumFileNameLength);
            }
            else if (settings.MaximumTotalNameLength != 0 &&
                     settings.MaximumTotalNameLength - ext.Length < filename.Length)
            {
                filename = filename.Substring(0, settings.MaximumTotalNameLength - ext.Length);
            }

            /* remove the end chars needed to allow a three digit index to be placed there */
            int limit = settings.MaximumFileNameLength != 0 ? settings.MaximumFileNameLength : filename.Length + 3;
            if (settings.MaximumTotalNameLength != 0)
            {
                limit = Math.Min(limit, settings.MaximumTotalNameLength - ext.Length);
            }
            filename = filename.Substring(0, Math.Max(0, Math.Min(filename.Length, limit - 3)));

            /* try to find a valid name (only 999 files allowed) */
            string save = filename;
            // Appends a three-digit index, "000" to "998"; the name is compared in the same
            // "NAME.EXT;ver" form as stored ISO names.
            for (int i = 0; i < 999; i++)
            {
                filename = save + i.ToString("D3");

                /* see if there is a file with the same name in this directory */
                String rhs = filename + "." + ext + ";" + ver.ToString();
                if (Parent.Find(type, rhs, true) == null)
                {
                    /* name is unique */
                    return true;
                }
            }
            // On false the truncated name is still returned through the ref parameters.
            return false;
        }
        #endregion

        /// <summary>
        /// Returns the Joliet (UCS2BE) name of the file
        /// </summary>
        /// <returns>Joliet name</returns>
        private String GetJolietName()
        {
            /* its the same as the local name */
            return GetLocalName();
        }
    }
}
