/*
 * Holds the tree of directories and files that will make up a disk image, together with its
 * settings, and is the entry point for changing that tree. Add resolves an absolute image path
 * through FindRoot into an existing parent directory and a leaf name. It then adds either one file
 * or a whole local directory recursively, raising the directory and file events as it goes. The
 * dirty flag is set whenever an element is added, renamed or removed. While WithinUpdate is true,
 * Add holds back SizeChanged, and setting WithinUpdate back to false raises it once.
 */
using System.Collections.Generic;

namespace Valvidor.Isofs
	{
	/*
	 * Fundamental storage structures for ISO filesystems
	 */
	[System.Serializable]
	public class DiskImageContents
		{
		/// <summary>
		/// 0x80000000 is 2^31 bytes, and AddFile refuses a file of this size or larger while the
		/// settings select ISO 9660.
		/// </summary>
		public const long MaximumISOFileSize = 0x80000000; /* 2 Gigabytes in Hex */

		#region fields
		/// <summary>
		/// The logger, file name, dirty flag and event handlers are not serialized, so after
		/// deserialization Initialize restores the logger, which FindRoot and IsValidLocalPath log
		/// through.
		/// </summary>
		[System.NonSerialized] private Valvidor.Logging.Logger m_logger;
		[System.NonSerialized] private string m_filename;
		private ImageSettings m_settings;
		private DiskImageDirectory m_toplevel; /* top-level iso_dir_entry */
		/// <summary>
		/// Null means there is no extension filter. AddExt creates the list on first use, and from
		/// then on AddFile accepts a file only if its extension matches an entry, ignoring case.
		/// </summary>
		private IList<string> m_allowed_exts;

		private bool m_within_update;
		[System.NonSerialized] private bool m_dirty;
		#endregion

		#region events
		[System.NonSerialized] public System.EventHandler<System.EventArgs> SizeChanged;
		[System.NonSerialized] public System.EventHandler<ImageChangedEventArgs> ImageChanged;
		[System.NonSerialized] public System.EventHandler<System.EventArgs> BeforeDirectoryAdd;
		[System.NonSerialized] public System.EventHandler<System.EventArgs> AfterDirectoryAdd;
		[System.NonSerialized] public System.EventHandler<AddingDirectoryEventArgs> AddingDirectory;
		[System.NonSerialized] public System.EventHandler<AddingFileEventArgs> AddingFile;
		#endregion

		#region properties
		public Valvidor.Logging.Logger Logger
			{
			set { m_logger = value; }
			get { return m_logger; }
			}
		public bool IsDirty
			{
			// Reports dirty if either this object or its settings changed, and the setter writes
			// both flags, so clearing it clears both.
			get { return m_dirty || m_settings.IsDirty; }
			set {
				m_dirty = value;
				m_settings.IsDirty = value;
				}
			}
		public ImageSettings Settings
			{
			get { return m_settings; }
			set {
				m_settings = value;
				// Hands the new settings to the root directory as well as storing them here.
				m_toplevel.UpdateSettings(m_settings);
				}
			}
		public string FileName
			{
			set { m_filename = value; }
			get { return m_filename; }
			}
		public DiskImageDirectory RootDirectory
			{
			get { return m_toplevel; }
			}
		public int FileCount
			{
			get { return RootDirectory.RecursiveFileCount; }
			}
		public int DirectoryCount
			{
			get { return RootDirectory.RecursiveDirectoryCount; }
			}
		public bool WithinUpdate
			{
			get { return m_within_update; }
			// This is a batch flag. While it is true, Add raises no SizeChanged, and setting it to
			// false raises SizeChanged once, even if nothing was added.
			set {
				m_within_update = value;
				/*
				 * send events from here
				 */
				if(!m_within_update)
					{
					if(SizeChanged != null)
						SizeChanged(this,new System.EventArgs());
					}
				}
			}
		#endregion
        
		/// <summary>
		/// Starts with default settings, an empty root directory built with those settings, an
		/// empty file name and no extension filter.
		/// </summary>
		public DiskImageContents(Valvidor.Logging.Logger l)
			{
			m_logger = l;
			m_settings = new ImageSettings();
			m_toplevel = new DiskImageDirectory(m_settings);
			m_filename = string.Empty;
			m_allowed_exts = null;
			}
		public bool ContainsFilesSized(long size)
			{
			// With no root there is nothing to match, so the result is false here and 0 in
			// RemoveFilesSized.
			if(m_toplevel == null)
				return false;
			return m_toplevel.ContainsFilesSized(size);
			}
		public int RemoveFilesSized(long size)
			{
			int count = 0;
			if(m_toplevel != null)
				{
				count = m_toplevel.RemoveFilesSized(size);
				}
			return count;
			}
		public void AddExt(string ext)
			{
			if(m_allowed_exts == null)
				m_allowed_exts = new List<string>();
			m_allowed_exts.Add(ext);
			}

		/// <summary>
		/// Resets only the two non-serialized fields: the logger and the file name.
		/// </summary>
		public void Initialize(Valvidor.Logging.Logger logger)
			{
			m_logger = logger;
			m_filename = string.Empty;
			}

		#region adding/removing from the image file
		public DiskImageElement Add(string isoloc,string local)
			{
			DiskImageElement ret = null;
			System.EventArgs empty = new System.EventArgs();
			// FindRoot rewrites isoloc in place to the last path element, so "/docs/a.txt" leaves
			// isoloc as "a.txt" and returns the docs directory.
			DiskImageDirectory parent = FindRoot(ref isoloc,"",0);
			if(parent == null)
				return null;
			// A local file is added as one file, and a local directory is added recursively
			// between the Before and After events. If the path is neither, ret stays null and no
			// event fires.
			if(System.IO.File.Exists(local))
				{
				ret = AddFile(parent,isoloc,local);
				}
			else if(System.IO.Directory.Exists(local))
				{
				if(BeforeDirectoryAdd != null)
					BeforeDirectoryAdd(this,empty);
				ret = AddDirectory(parent,isoloc,local);
				if(AfterDirectoryAdd != null)
					AfterDirectoryAdd(this,empty);
				}
			// SizeChanged fires only when something was added and no batch is open. AddFile
			// returns null for filtered or duplicate files.
			if((ret != null) && (SizeChanged != null) && (m_within_update == false))
				SizeChanged(this,empty);
			return ret;
			}
		/// <summary>
		/// Changes only the local name and raises ImageChanged with Renamed, and it returns true in
		/// every case.
		/// </summary>
		public bool RenameElement(DiskImageDirectory parent,DiskImageElement elem,string newname)
			{
			m_dirty = true;
			elem.LocalName = newname;
			if(ImageChanged != null)
				ImageChanged(this,new ImageChangedEventArgs(elem,ImageChangedEventArgs.ChangeType.Renamed));
			return true;
			}
		/// <summary>
		/// The new directory has no local source. SizeChanged fires here even while WithinUpdate is
		/// true.
		/// </summary>
		public DiskImageDirectory AddNewDir(DiskImageDirectory parent,string name)
			{
			m_dirty = true;
			DiskImageDirectory ret = new DiskImageDirectory(m_settings);
			ret.LocalName = name;
			parent.Add(ret);
			if(SizeChanged != null)
				{
				System.EventArgs args = new System.EventArgs();
				SizeChanged(this,args);
				}
			return ret;
			}
		/// <summary>
		/// Detaches elem from its own parent. Listeners see ImageChanged (Removed) first and then
		/// SizeChanged, whatever the WithinUpdate state.
		/// </summary>
		public void Remove(DiskImageElement elem)
			{
			m_dirty = true;
			DiskImageDirectory parent = elem.Parent;
			parent.Remove(elem);
			if(ImageChanged != null)
				{
				ImageChangedEventArgs args = new ImageChangedEventArgs(elem,ImageChangedEventArgs.ChangeType.Removed);
				ImageChanged(this,args);
				}
			if(SizeChanged != null)
				{
				System.EventArgs empty = new System.EventArgs();
				SizeChanged(this,empty);
				}
			}
		#endregion

		#region Directory Tree Navigation
		/// <summary>
		/// Splits an absolute image path into an existing parent directory, which it returns, and
		/// the leaf name, which it writes back into path. Each failure is logged and returns null.
		/// The filename and lineno arguments only shape the error prefix, and an empty filename
		/// gives "-add: ".
		/// </summary>
		private DiskImageDirectory FindRoot(ref string path,string filename,uint lineno)
			{
			if(path[0] != '/')
				{
				string text;
				if(filename.Length > 0)
					text = filename + ": line " + lineno + ": ";
				else
					text = "-add: ";
				text += "all ISO paths must be absolute paths (begin with a '/') - '" + path + "'";
				m_logger.LogMessage(new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text));
				return null;
				}
			// Removes the leading slash so that Split does not yield an empty first element.
			path = path.Substring(1);
			char[] sep = new char[] { '/' };
			string[] elems = path.Split(sep);
			int i = 0;
			DiskImageDirectory root = RootDirectory;
			/*
			 * catch "/" and set parent to root
			 */
			if(elems.GetLength(0) == 1)
				{
				// A single element means the parent is the root: "/x" gives leaf "x", and "/"
				// gives an empty leaf.
				path = elems[0];
				return m_toplevel;
				}
			// Walks every element except the last, and each one must already exist as a directory.
			// For example, "/a/b/c.txt" splits into a, b and c.txt, walks a then b, and leaves
			// c.txt as the leaf.
			while(i < elems.GetLength(0) - 1)
				{
				DiskImageElement iter = root.Find(DiskImageElement.NameType.Local,elems[i],false);
				if(iter == null)
					{
					string text;
					if(filename.Length > 0)
						text = filename + ": line " + lineno + ": ";
					else
						text = "-add: ";
					text += "an element of the path does not exist - '" + root.GetPath(DiskImageElement.NameType.Local) + "/" + elems[i] + "'";
					m_logger.LogMessage(new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text));
					return null;
					}
				if(iter is DiskImageDirectory == false)
					{
					string text;
					if(filename.Length > 0)
						text = filename + ": line " + lineno + ": ";
					else
						text = "-add: ";
					text += "an element of the path is not a directory - '" + path + "'";
					m_logger.LogMessage(new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text));
					return null;
					}
				++i;
				root = (DiskImageDirectory)iter;
				}
			// After the loop, i is the last index, so path becomes the leaf name.
			path = elems[i];
			return root;
			}
		private DiskImageFile AddFile(DiskImageDirectory root,string name,string local)
			{
			if(m_allowed_exts != null)
				{
				/*
				 * first check for allowed extensions
				 */
				string ext = System.IO.Path.GetExtension(local);
				// Files with no extension skip the filter.
				if(ext.Length > 0)
					{
					// GetExtension keeps the dot, so ".TXT" becomes "txt". Allowed entries are
					// lowered as well, so the match ignores case.
					if(ext[0] == '.')
						ext = ext.Substring(1).ToLower();
					bool found = false;
					foreach(string str in m_allowed_exts)
						{
						if(str.ToLower() == ext)
							{
							found = true;
							break;
							}
						}
					if(!found)
						return null;
					}
				}

			{
			System.IO.FileInfo fi = new System.IO.FileInfo(local);
			// Throwing instead of returning null stops the whole Add call, including any enclosing
			// AddDirectory recursion. Files already added before this one stay in the tree.
			if((fi.Length >= MaximumISOFileSize) && m_settings.IsISO9660)
				{
				throw new System.Exception("cannot add a file over 2 Gbytes to an ISO image, select 'Image Settings' to set the image type to UDF only");
				}
			}

			// Duplicates are checked against the requested name, and a duplicate is skipped by
			// returning null.
			if(root.Contains(DiskImageElement.NameType.Local,name))
				{
				return null;
				}
			
			// The dirty flag is set only once the file passes every check.
			m_dirty = true;
			DiskImageFile newElem = new DiskImageFile(m_settings,local);
			newElem.LocalName = name;
			root.Add(newElem);
			if(AddingFile != null)
				{
				AddingFileEventArgs args = new AddingFileEventArgs(local);
				AddingFile(this,args);
				}
			return newElem;
			}
		/// <summary>
		/// Adds the directory to its parent and raises AddingDirectory before reading its contents.
		/// Then it adds files before subdirectories, recursing once per subdirectory level. Files
		/// that AddFile rejects are dropped silently.
		/// </summary>
		private DiskImageDirectory AddDirectory(DiskImageDirectory root,string name,string local)
			{
			/*
			 * go into this directory
			 */
			m_dirty = true;
			DiskImageDirectory ret = new DiskImageDirectory(m_settings,local);
			ret.LocalName = name;
			root.Add(ret);
			if(AddingDirectory != null)
				{
				AddingDirectoryEventArgs args = new AddingDirectoryEventArgs(root,ret);
				AddingDirectory(this,args);
				}
			string[] files = System.IO.Directory.GetFiles(local);
			foreach(string elem in files)
				{
				AddFile(ret,System.IO.Path.GetFileName(elem),elem);
				}
			string[] dirs = System.IO.Directory.GetDirectories(local);
			foreach(string elem in dirs)
				{
				AddDirectory(ret,System.IO.Path.GetFileName(elem),elem);
				}
			return ret;
			}
		#endregion

		#region validation functions
		/// <summary>
		/// Works on a copy, so the caller's path is unchanged, but FindRoot still logs any error it
		/// finds.
		/// </summary>
		private bool IsValidIsoPath(string path,string filename,uint lineno)
			{
			string local = path;
			return FindRoot(ref local,filename,lineno) != null;
			}
		/// <summary>
		/// Directories pass at once. For an existing file, each exception from the FileInfo
		/// constructor is logged with the reference file and line and sets the result to false.
		/// </summary>
		private bool IsValidLocalPath(string path,string filename,uint lineno)
			{
			bool success = true;
			if(System.IO.Directory.Exists(path))
				{
				success = true;
				}
			else if(System.IO.File.Exists(path))
				{
				System.IO.FileInfo fi = null;
				try
					{
					fi = new System.IO.FileInfo(path);
					}
				catch(System.ArgumentException)
					{
					string text = filename + ": line " + lineno;
					text += "referenced file '" + path + "' - invalid path name";
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text);
					m_logger.LogMessage(msg);
					success = false;
					}
				catch(System.Security.SecurityException)
					{
					string text = filename + ": line " + lineno;
					text += "referenced file '" + path + "' - access denied";
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text);
					m_logger.LogMessage(msg);
					success = false;
					}
				catch(System.UnauthorizedAccessException)
					{
					string text = filename + ": line " + lineno;
					text += "referenced file '" + path + "' - access denied";
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text);
					m_logger.LogMessage(msg);
					success = false;
					}
				catch(System.IO.PathTooLongException)
					{
					string text = filename + ": line " + lineno;
					text += "referenced file '" + path + "' - invalid path name, too long";
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text);
					m_logger.LogMessage(msg);
					success = false;
					}
				catch(System.NotSupportedException)
					{
					string text = filename + ": line " + lineno;
					text += "referenced file '" + path + "' - invalid path name, contains invalid ':' character";
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text);
					m_logger.LogMessage(msg);
					success = false;
					}

				if(fi.Exists == false)
					{
					string text = filename + ": line " + lineno;
					text += "referenced file '" + path + "' - no such file or directory";
					Valvidor.Logging.UserMessage msg = new Valvidor.Logging.UserMessage(Valvidor.Logging.UserMessage.Category.Error,1,text);
					m_logger.LogMessage(msg);
					success = false;
					}
				}
			return success;
			}
		/// <summary>
		/// The set contains only upper-case letters, so any lower-case character fails
		/// CheckValidAChars.
		/// </summary>
		[System.NonSerialized] private const string ValidAChars = " !\"%&'()*+,-./0123456789;:<=>?ABCDEFGHIJKLMNOPQRSTUVWXYZ_";
		/// <summary>
		/// Every character must appear in ValidAChars, and an empty string passes.
		/// </summary>
		public static bool CheckValidAChars(string str)
			{
			foreach(char c in str)
				{
				if(ValidAChars.IndexOf(c) == -1)
					{
					return false;
					}
				}
			return true;
			}
		public static bool CheckValidDChars(string str)
			{
			foreach(char c in str)
				{
				// d-characters: the digits, the uppercase letters A to Z and the underscore
				if(!((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c == '_')))
					{
					return false;
					}
				}
			return true;
			}
		/// <summary>
		/// Works like CheckValidDChars but also accepts the '.' and ';' separators, so
		/// "README.TXT;1" passes and "readme.txt" fails.
		/// </summary>
		public static bool CheckValidDCharsSep1Sep2(string str)
			{
			foreach(char c in str)
				{
				if(!((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c == '_') || (c == '.') || (c == ';')))
					{
					return false;
					}
				}
			return true;
			}
		#endregion
		}
	}
