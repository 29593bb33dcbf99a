/*
 * Describes one image directory as a directory ICB in the UDF part of the image by supplying the
 * values its base class asks for. The block of this descriptor is the directory's UdfFileEntry
 * location. Its single content extent points at the directory's UdfFileIdentifierDescriptor
 * location, sized by UDFDirectoryAndFileTask.DirectorySizeInBytes.
 */
using System;
using System.IO;

namespace Valvidor.Isofs
	{
	class DirectoryEntryDescriptor : InformationControlBlockTask
		{
		DiskImageDirectory m_dir;
		public DirectoryEntryDescriptor(DiskImageDirectory dir)
			{
			m_dir = dir;
			BlockAddress = m_dir.GetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileEntry).Location;
			}
		protected override InformationControlBlockTask.ICBType GetIcbType()
			{
			return InformationControlBlockTask.ICBType.Directory;
			}
		protected override short GetStrategy()
			{
			return 4;
			}
		protected override short GetStrategyParameter()
			{
			return 0;
			}
		protected override short GetMaxEntries()
			{
			return 1;
			}
		protected override long GetInformationLength()
			{
			return UDFDirectoryAndFileTask.DirectorySizeInBytes(m_dir);
			}
		protected override int GetContentExtentCount()
			{
			return 1;
			}
		protected override ExtentAd GetContentExtent(int which)
			{
			long location = m_dir.GetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileIdentifierDescriptor).Location;
			return new ExtentAd(location,(int)GetInformationLength());
			}
		protected override short GetLinkCount()
			{
			// The link count is one plus the directory's DirectoryCount, so a directory with three
			// subdirectories gives 4.
			short ret = 1;
			ret += (short)m_dir.DirectoryCount;
			return ret;
			}
		protected override DateTime AccessDate(DiskImageCreator creator)
			{
			// Directories with no existing local source, such as those made by AddNewDir, keep the
			// configured creation time.
			DateTime ret = creator.Settings.UdfSettings.CreationDateTime;
			if(System.IO.Directory.Exists(m_dir.FileSystemLocation))
				{
				DirectoryInfo di = new DirectoryInfo(m_dir.FileSystemLocation);
				ret = di.LastAccessTime;
				}
			return ret;
			}
		protected override DateTime ModificationDate(DiskImageCreator creator)
			{
			DateTime ret = creator.Settings.UdfSettings.CreationDateTime;
			if(System.IO.Directory.Exists(m_dir.FileSystemLocation))
				{
				DirectoryInfo di = new DirectoryInfo(m_dir.FileSystemLocation);
				ret = di.LastWriteTime;
				}
			return ret;
			}
		protected override DateTime AttributeDate(DiskImageCreator creator)
			{
			return creator.Settings.UdfSettings.CreationDateTime;
			}
		}
	}
