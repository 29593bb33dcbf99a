using System;
using System.Collections.Generic;
using System.Text;

namespace Valvidor.Isofs
{
    [Serializable]
    public class DiskImageDirectory : Valvidor.Isofs.DiskImageElement, IEnumerable<DiskImageElement>
    {
        #region local types
        public enum DirectoryLocationType
        {
            ISO9660,                    // used for iso 9660 descriptors and path tables
            Joliet,                     // used for joliet descriptors and path tables
            UdfFileEntry,               // used for udf file entry descriptor
            UdfFileIdentifierDescriptor // used for udf file identifier descriptors
        }
        #endregion

        #region constants
        /// <summary>
        /// Directory names may not contain '.' or ';', unlike file names.
        /// </summary>
        private const String ValidDirNameChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_";
        #endregion

        #region local fields
        private IList<DiskImageElement> m_contents;   // contents of the directory
        /// <summary>
        /// Path table numbers are assigned per build and are not serialized.
        /// </summary>
        [NonSerialized]
        public UInt16 PathTableEntryNumber;           // path table entry number for this directory
        [NonSerialized]
        public EventHandler<DiskImageDirectoryChangedArgs> Changed;   // who are we to notify upon change
        #endregion

        #region constructor
        /// <summary>
        /// constructor for handling .iso image files 
        /// </summary>
        /// <param name="settings">settings for the image</param>
        /// <param name="fsloc">file system location</param>
        public DiskImageDirectory(ImageSettings settings) : base(settings, "")
        {
            m_contents = new List<DiskImageElement>();
        }
        public DiskImageDirectory(ImageSettings settings, String fsloc) : base(settings, fsloc)
        {
            m_contents = new List<DiskImageElement>();
        }
        #endregion

        #region public properties
        /// <summary>
        /// Returns the number of directories in the list
        /// </summary>
        public int DirectoryCount
        {
            get
            {
                int dirs = 0;
                foreach (DiskImageElement e in m_contents)
                {
                    if (e is DiskImageDirectory)
                    {
                        dirs++;
                    }
                }
                return dirs;
            }
        }

        /// <summary>
        /// Returns the number of files in the directory
        /// </summary>
        public int FileCount
        {
            get
            {
                int files = 0;
                foreach (DiskImageElement e in m_contents)
                {
                    if (e is DiskImageFile)
                    {
                        files++;
                    }
                }
                return files;
            }
        }

        /// <summary>
        /// Immediate number of entries in the directory
        /// </summary>
        public int Count
        {
            get { return m_contents.Count; }
        }

        /// <summary>
        /// recursive number of files/directories from this one
        /// </summary>
        public int RecursiveTotalCount
        {
            get
            {
                return RecursiveDirectoryCount + RecursiveFileCount;
            }
        }

        /// <summary>
        /// Returns the recursive entry count of directories in the file
        /// </summary>
        public int RecursiveDirectoryCount
        {
            get
            {
                // Counts this directory itself, so a directory with no subdirectories returns 1.
                int dirs = 1;
                foreach (DiskImageElement e in m_contents)
                {
                    if (e is DiskImageDirectory)
                    {
                        dirs += ((DiskImageDirectory)e).RecursiveDirectoryCount;
                    }
                }
                return dirs;
            }
        }

        /// <summary>
        /// Returns the recursive files count total
        /// </summary>
        public int RecursiveFileCount
        {
            get
            {
                int files = 0;
                foreach (DiskImageElement e in m_contents)
                {
                    if (e is DiskImageFile)
                    {
                        files++;
                    }
                    else
                    {
                        if (e is DiskImageDirectory)
                        {
                            files += ((DiskImageDirectory)e).RecursiveFileCount;
                        }
                    }
                }
                return files;
            }
        }

        /// <summary>
        /// Returns how deep the directory is, where root is directory 1
        /// </summary>
        public int Level
        {
            get
            {
                if (this.Parent == null)
                {
                    // Root is level 1, while Depth counts the root as 0.
                    return 1;
                }
                return Parent.Level + 1;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Gets the size of a directory file in bytes
        /// </summary>
        /// <param name="type">type of directory</param>
        /// <returns>size in bytes</returns>
        public int GetExtentSizeInBytes(NameType type)
        {
            // 68 bytes covers the "." and ".." records of 34 bytes each.
            int total = 68;
            Encoding e = CreatorTask.GetEncoding(type);
            foreach (DiskImageElement elem in this)
            {
                byte[] name = e.GetBytes(elem.GetName(type));
                // A 33-byte fixed record header plus the name, padded so the record length stays
                // even.
                int len = name.GetLength(0) + 33;
                if (name.GetLength(0) % 2 == 0)
                {
                    len++;    /* add pad byte (pad to word boundary) */
                }
                // A record never spans a sector; if it would cross, the total jumps to the next
                // 2048-byte boundary, matching the padding in DirectoryTask.
                int extent = (total / 2048);
                if ((total + len) / 2048 != extent)
                {
                    total = (extent + 1) * 2048;
                }
                total += len;
            }
            return total;
        }

        /// <summary>
        /// Returns the size of a directory in blocks
        /// </summary>
        /// <param name="type">type of directory</param>
        /// <returns>size in blocks</returns>
        public int GetExtentSizeInBlocks(NameType type)
        {
            int bytes = GetExtentSizeInBytes(type);
            int blocks = bytes / 2048;
            if (bytes % 2048 != 0)
            {
                blocks++;
            }
            return blocks;
        }

        /// <summary>
        /// Uses "&gt;= size", while RemoveFilesSized removes only files strictly larger.
        /// </summary>
        public bool ContainsFilesSized(long size)
        {
            foreach (DiskImageElement element in this)
            {
                if (element is DiskImageDirectory)
                {
                    DiskImageDirectory dir = ((DiskImageDirectory)element);
                    if (dir.ContainsFilesSized(size))
                    {
                        return true;
                    }
                }
                else if (element is DiskImageFile)
                {
                    if (((DiskImageFile)element).FileSizeInBytes >= size)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public int RemoveFilesSized(long size)
        {
            IList<DiskImageFile> files_to_del = new List<DiskImageFile>();
            int count = 0;
            // Files are collected first and removed after the loop, since removing during
            // enumeration would invalidate the enumerator.
            foreach (DiskImageElement element in this)
            {
                if (element is DiskImageDirectory)
                {
                    DiskImageDirectory dir = (DiskImageDirectory)element;
                    count += dir.RemoveFilesSized(size);
                }
                else if (element is DiskImageFile)
                {
                    DiskImageFile file = (DiskImageFile)element;
                    if (file.FileSizeInBytes > size)
                    {
                        files_to_del.Add(file);
                    }
                }
            }
            count += files_to_del.Count;
            foreach (DiskImageFile d in files_to_del)
            {
                this.Remove(d);
            }
            return count;
        }

        /// <summary>
        /// Clears out all files and subdirectories from the directory
        /// </summary>
        public void Clear()
        {
            /* just remove elements from the list */
            m_contents.Clear();

            /* check if anyone cares */
            if (Changed != null)
            {
                /* notify client program of change */
                DiskImageDirectoryChangedArgs args = new DiskImageDirectoryChangedArgs(DiskImageDirectoryChangedArgs.ChangeType.RemoveAllElements, null);
                Changed(this, args);
            }
        }

        /// <summary>
        /// Adds a DiskImageElement to the directory
        /// </summary>
        /// <param name="elem">element to add</param>
        public void Add(DiskImageElement elem)
        {
            // Parent is set after insertion; sorting uses only local names, which do not need the
            // parent.
            AddElement(elem);
            elem.Parent = this;

            /* check if anyone cares */
            if (Changed != null)
            {
                /* notify client program of change */
                DiskImageDirectoryChangedArgs args = new DiskImageDirectoryChangedArgs(DiskImageDirectoryChangedArgs.ChangeType.AddElement, elem);
                Changed(this, args);
            }
        }

        /// <summary>
        /// Removes a disk image element from the directory
        /// </summary>
        /// <param name="elem">element to remove</param>
        public void Remove(DiskImageElement elem)
        {
            /* just remove element */
            m_contents.Remove(elem);

            /* clear element's parent */
            elem.Parent = null;

            /* check if anyone cares */
            if (Changed != null)
            {
                /* notify client program of change */
                DiskImageDirectoryChangedArgs args = new DiskImageDirectoryChangedArgs(DiskImageDirectoryChangedArgs.ChangeType.RemoveElement, elem);
                Changed(this, args);
            }
        }

        /// <summary>
        /// Finds an element in the directory by type and name, and returns it
        /// </summary>
        /// <param name="name">name of the disk image element</param>
        /// <returns>disk image element</returns>
        public DiskImageElement Find(NameType type, String name, bool mappedonly)
        {
            // With mappedonly true this does not trigger name mapping, which avoids recursing into
            // sibling names while one is being computed.
            foreach (DiskImageElement elem in this)
            {
                if (mappedonly)
                {
                    /* if the name is not mapped, we can't possibly match it */
                    if (elem.GetNameIfSet(type) == name)
                    {
                        return elem;
                    }
                }
                else
                {
                    // May compute and cache names for siblings as a side effect.
                    if (elem.GetName(type) == name)
                    {
                        return elem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if an element with the name exists in the directory (for all name types)
        /// </summary>
        /// <param name="name">element name</param>
        /// <returns>true or false</returns>
        public bool Contains(NameType type, String name)
        {
            foreach (DiskImageElement elem in this)
            {
                if (elem.GetName(type) == name)
                {
                    return true;
                }
            }
            return false;
        }

        public override void UpdateSettings(ImageSettings settings)
        {
            UpdateMySettings(settings);
            // Settings move down to every descendant so all cached names are cleared.
            foreach (DiskImageElement elem in m_contents)
            {
                elem.UpdateSettings(settings);
            }
        }

        public override void PrintNode(Valvidor.Logging.Logger logger, Valvidor.Logging.UserMessage.Category c, int indent, bool recurse)
        {
            String print_out = "";
            for (int i = 0; i < indent; i++)
            {
                print_out += ' ';
            }
            if (Parent == null)
            {
                print_out += '/';
            }
            else
            {
                print_out += GetName(NameType.Local);
            }
            logger.LogMessage(new Valvidor.Logging.UserMessage(c, 0, print_out));
            if (recurse == true)
            {
                foreach (DiskImageElement elem in this)
                {
                    elem.PrintNode(logger, c, indent + 4, recurse);
                }
            }
        }

        public void GetFiles(ref IList<DiskImageFile> list, bool recurse)
        {
            /* do local files */
            foreach (DiskImageElement e in this)
            {
                if (e is DiskImageFile)
                {
                    list.Add((DiskImageFile)e);
                }
            }

            /* do it through all subdirs if they want it */
            if (recurse == true)
            {
                foreach (DiskImageElement e in this)
                {
                    if (e is DiskImageDirectory)
                    {
                        DiskImageDirectory d = (DiskImageDirectory)e;
                        d.GetFiles(ref list, true);
                    }
                }
            }
        }

        public void GetDirectories(ref IList<DiskImageDirectory> list, bool recurse)
        {
            /* do local dirs */
            foreach (DiskImageElement e in this)
            {
                if (e is DiskImageDirectory)
                {
                    list.Add((DiskImageDirectory)e);
                }
            }

            /* do it through all subdirs if they want it */
            if (recurse == true)
            {
                foreach (DiskImageElement e in this)
                {
                    if (e is DiskImageDirectory)
                    {
                        DiskImageDirectory d = (DiskImageDirectory)e;
                        d.GetDirectories(ref list, true);
                    }
                }
            }
        }

        /// <summary>
        /// returns the path table entry size for the directory
        /// </summary>
        /// <param name="type">which type of path table entry</param>
        /// <returns>size</returns>
        public int GetPathTableEntrySize(NameType type)
        {
            int len;

            /* calc length of path table entry */
            Encoding e;
            if (type == NameType.ISO9660)
            {
                // ISO names use one byte per character; Joliet uses two bytes, big-endian.
                e = System.Text.Encoding.ASCII;
            }
            else
            {
                e = System.Text.Encoding.BigEndianUnicode;
            }

            String name = GetName(type);
            if (name.Length == 0)
            {
                /* root directory name "\0" */
                len = 9;
            }
            else
            {
                byte[] b = e.GetBytes(name);
                // 8-byte fixed path table header plus the identifier, padded to even length.
                len = 8 + b.GetLength(0);
            }
            if (len % 2 == 1)           /* if odd, add a pad byte to get word boundary entry */
            {
                len++;
            }
            return len;
        }

        /// <summary>
        /// Returns an enumerator of this object
        /// </summary>
        /// <returns>enumerator</returns>
        public IEnumerator<DiskImageElement> GetEnumerator()
        {
            return m_contents.GetEnumerator();
        }
        #endregion

        #region explicit IEnumerable implementation
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Sets the extent information
        /// </summary>
        /// <param name="type">type of the location</param>
        /// <param name="extent">extent information</param>
        public void SetDirectoryLocation(DirectoryLocationType type, ExtentAd extent)
        {
            // A directory holds one extent per location type, always stored at index 0.
            SetExtent((int) type, 0, extent);
        }

        /// <summary>
        /// Returns location of directory information
        /// </summary>
        /// <param name="type">type of location</param>
        /// <returns>extent information</returns>
        public ExtentAd GetDirectoryLocation(DirectoryLocationType type)
        {
            return GetExtent((int) type, 0);
        }

        /// <summary>
        /// Gets the file name based on iso9660 format lvl 1 restraints
        /// </summary>
        /// <returns>file name</returns>
        protected override String GetISO9660Name()
        {
            String name = GetLocalName();
            name = RemoveIllegalCharacters(m_settings.ISO9660Settings, name, ValidDirNameChars);
            // Shortened names have their uniqueness checked by ShortenName; names not shortened
            // are checked by CheckForDuplicateNames, and an empty name (root) is left alone.
            if (name.Length > m_settings.ISO9660Settings.MaximumDirectoryLength && m_settings.ISO9660Settings.MaximumDirectoryLength != 0)
            {
                name = ShortenName(NameType.ISO9660, name, m_settings.ISO9660Settings.MaximumDirectoryLength);
            }
            else if (name != String.Empty)
            {
                name = CheckForDuplicateNames(NameType.ISO9660, name);
            }
            return name;
        }
        #region protected function   Name, Ext, Version, Sort
        /// <summary>
        /// Splits at the last '.', so "a.b.c" gives name "a.b" and extension "c".
        /// </summary>
        private String GetFileName(String n)
        {
            int period = n.LastIndexOf('.');
            if (period == -1)
            {
                return n;
            }
            return n.Substring(0, period);
        }

        private String GetFileExt(String n)
        {
            String ext = String.Empty;
            int period = n.LastIndexOf('.');
            if (period == -1)
            {
                /* no file extension */
                return String.Empty;
            }
            period++;
            while (period < n.Length && n[period] != ';')
            {
                ext += n[period++];
            }
            return ext;
        }

        private int GetFileVersion(String n)
        {
            int ver;
            // A missing or non-numeric version sorts as 0.
            int semicolon = n.LastIndexOf(';');
            if (semicolon == -1)
            {
                return 0;
            }
            if (!Int32.TryParse(n.Substring(semicolon + 1), out ver))
            {
                return 0;
            }
            return ver;
        }
        private String PadName(String name, int len)
        {
            if (name.Length == len)
            {
                return name;
            }
            String s = name;
            while (s.Length < len)
            {
                s += ' ';
            }
            return s;
        }
        private int CompareNames(String n1, String n2)
        {
            String name_n1 = GetFileName(n1);
            String name_n2 = GetFileName(n2);
            // Space padding makes the shorter name compare as if filled with spaces, e.g. "AB"
            // against "ABC" compares "AB " with "ABC".
            name_n1 = PadName(name_n1, Math.Max(name_n1.Length, name_n2.Length));
            name_n2 = PadName(name_n2, Math.Max(name_n1.Length, name_n2.Length));
            // Uses culture-sensitive CompareTo, not ordinal byte order.
            if (name_n1.CompareTo(name_n2) < 0)
            {
                return -1;
            }
            else if (name_n1.CompareTo(name_n2) > 0)
            {
                return 1;
            }

            /* same file name - check file extension */
            String ext_n1 = GetFileExt(n1);
            String ext_n2 = GetFileExt(n2);
            ext_n1 = PadName(ext_n1, Math.Max(ext_n1.Length, ext_n2.Length));
            ext_n2 = PadName(ext_n2, Math.Max(ext_n1.Length, ext_n2.Length));
            if (ext_n1.CompareTo(ext_n2) < 0)
            {
                return -1;
            }
            else if (ext_n1.CompareTo(ext_n2) > 0)
            {
                return 1;
            }

            /* same file name, same ext - check version number */
            int ver_n1 = GetFileVersion(n1);
            int ver_n2 = GetFileVersion(n2);
            if (ver_n1 < ver_n2)
            {
                return -1;
            }
            else if (ver_n1 > ver_n2)
            {
                return 1;
            }

            /* ok- they must be the same */
            return 0;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Adds an element to the list, in alphabetical order
        /// </summary>
        /// <param name="elem">element to add to the list</param>
        private void AddElement(DiskImageElement elem)
        {
            if (m_contents.Count == 0)
            {
                /* special case - first entry */
                m_contents.Add(elem);
                return;
            }
            int i = 0;
            bool added = false;
            for (; i < m_contents.Count; i++)
            {
                // Insertion sort by local name keeps the contents ordered for enumeration; equal
                // names go after the existing ones.
                if (CompareNames(elem.GetName(NameType.Local),
                                 m_contents[i].GetName(NameType.Local)) < 0)
                {
                    /* new element is less than the current element */
                    added = true;
                    m_contents.Insert(i, elem);
                    break;
                }
            }
            if (added == false)
            {
                /* either we didn't find it or got to the end of the list */
                m_contents.Add(elem);
            }
        }

        #endregion
    }
}
