using System;
using System.IO;

namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF file entry for a file. It is placed at the file's UDFFileEntryLocation block, and its
	/// content extents are the file's data extents, counted from the partition start.
	/// </summary>
	class FileEntryDescriptor : InformationControlBlockTask
		{
		DiskImageFile m_file;
		long m_partition_start;
		public FileEntryDescriptor(DiskImageFile file,long partition_start)
			{
			m_file = file;
			m_partition_start = partition_start;
			BlockAddress = m_file.GetFileExtent(DiskImageFile.FileLocationType.UDFFileEntryLocation,0).Location;
			}
		protected override InformationControlBlockTask.ICBType GetIcbType()
			{
			return InformationControlBlockTask.ICBType.File;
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
			return m_file.FileSizeInBytes;
			}
		protected override int GetContentExtentCount()
			{
			// An empty file has its zero-length data extent, but no content to describe.
			if(m_file.FileSizeInBytes == 0)
				return 0;
			return m_file.GetFileExtentCount(DiskImageFile.FileLocationType.DataLocation);
			}
		protected override ExtentAd GetContentExtent(int which)
			{
			ExtentAd data = m_file.GetFileExtent(DiskImageFile.FileLocationType.DataLocation,which);
			return new ExtentAd(data.Location - m_partition_start,data.Bytes);
			}
		protected override short GetLinkCount()
			{
			return 1;
			}
		protected override DateTime AccessDate(DiskImageCreator creator)
			{
			if(File.Exists(m_file.FileSystemLocation))
				return File.GetLastAccessTime(m_file.FileSystemLocation);
			return creator.Settings.UdfSettings.CreationDateTime;
			}
		protected override DateTime ModificationDate(DiskImageCreator creator)
			{
			if(File.Exists(m_file.FileSystemLocation))
				return File.GetLastWriteTime(m_file.FileSystemLocation);
			return creator.Settings.UdfSettings.CreationDateTime;
			}
		protected override DateTime AttributeDate(DiskImageCreator creator)
			{
			return creator.Settings.UdfSettings.CreationDateTime;
			}
		}
	}
