using System.Collections.Generic;

namespace Valvidor.Isofs
	{
	/// <summary>
	/// The start of the UDF partition: the file set descriptor and its terminator, then for each
	/// directory its file entry and file identifier descriptors, then a file entry for each file.
	/// All their locations count from the partition start, which is this task's first block.
	/// </summary>
	class UDFDirectoryAndFileTask : UdfDescriptorTask
		{
		private IList<DiskImageDirectory> m_dirs;
		private IList<DiskImageFile> m_files;

		/// <summary>
		/// The bytes of a directory's file identifier descriptors: the parent entry, then one
		/// for each element, each padded to a multiple of 4 bytes.
		/// </summary>
		public static long DirectorySizeInBytes(DiskImageDirectory dir)
			{
			long size = FileIdentifierSize(0);
			foreach(DiskImageElement elem in dir)
				size += FileIdentifierSize(GetCS0Name(elem.GetName(DiskImageElement.NameType.UDF)).Length);
			return size;
			}
		private static int FileIdentifierSize(int namelen)
			{
			return (38 + namelen + 3) / 4 * 4;
			}

		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			long start = info.CurrentBlock;
			// the file set descriptor and the terminating descriptor
			info.CurrentBlock += 2;
			m_dirs = creator.GetDirectoryList(DiskImageElement.NameType.UDF);
			foreach(DiskImageDirectory dir in m_dirs)
				{
				dir.SetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileEntry,new ExtentAd(info.CurrentBlock - start,info.BlockSize));
				info.CurrentBlock += 1;
				ExtentAd fids = new ExtentAd(info.CurrentBlock - start,DirectorySizeInBytes(dir));
				dir.SetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileIdentifierDescriptor,fids);
				info.CurrentBlock += fids.Sectors;
				}
			m_files = new List<DiskImageFile>();
			creator.RootDirectory.GetFiles(ref m_files,true);
			foreach(DiskImageFile file in m_files)
				{
				file.SetFileExtent(DiskImageFile.FileLocationType.UDFFileEntryLocation,0,new ExtentAd(info.CurrentBlock - start,info.BlockSize));
				info.CurrentBlock += 1;
				}
			return true;
			}
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			UpdatePercent(creator,info,strm);
			UdfDescriptorTask fsd = new FileSetDescriptorTask();
			fsd.Write(creator,info,strm);
			UdfDescriptorTask td = new TerminatingDescriptorTask();
			td.BlockAddress = 1;
			td.Write(creator,info,strm);
			long unique = 16;
			foreach(DiskImageDirectory dir in m_dirs)
				{
				InformationControlBlockTask fe = new DirectoryEntryDescriptor(dir);
				fe.UniqueId = dir.Parent == null ? 0 : unique++;
				fe.Write(creator,info,strm);
				WriteFileIdentifiers(dir,strm);
				}
			foreach(DiskImageFile file in m_files)
				{
				InformationControlBlockTask fe = new FileEntryDescriptor(file,BlockAddress);
				fe.UniqueId = unique++;
				fe.Write(creator,info,strm);
				}
			return true;
			}

		/// <summary>
		/// Writes the file identifier descriptors of a directory back to back, padded to a whole
		/// block; each tag records the block it starts in.
		/// </summary>
		private void WriteFileIdentifiers(DiskImageDirectory dir,IsoWriteStream strm)
			{
			ExtentAd loc = dir.GetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileIdentifierDescriptor);
			DiskImageDirectory parent = dir.Parent == null ? dir : dir.Parent;
			byte[] buff = new byte[0];
			// the parent entry: parent and directory bits, no name
			AddBytes(ref buff,MakeFileIdentifier(0x0a,parent.GetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileEntry).Location,new byte[0],loc.Location));
			foreach(DiskImageElement elem in dir)
				{
				byte[] name = GetCS0Name(elem.GetName(DiskImageElement.NameType.UDF));
				long tagloc = loc.Location + buff.Length / 2048;
				if(elem is DiskImageDirectory)
					AddBytes(ref buff,MakeFileIdentifier(0x02,((DiskImageDirectory)elem).GetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileEntry).Location,name,tagloc));
				else
					AddBytes(ref buff,MakeFileIdentifier(0x00,((DiskImageFile)elem).GetFileExtent(DiskImageFile.FileLocationType.UDFFileEntryLocation,0).Location,name,tagloc));
				}
			strm.Write(buff);
			strm.WriteZeros(loc.Sectors * 2048 - buff.Length);
			}
		/// <summary>
		/// A file identifier descriptor (tag 257): version 1, the characteristics, the name length,
		/// the long_ad of the element's file entry, no implementation use, the name and padding.
		/// </summary>
		private static byte[] MakeFileIdentifier(byte characteristics,long icb,byte[] name,long tagloc)
			{
			byte[] body = new byte[0];
			AddShort(ref body,1);
			AddByte(ref body,characteristics);
			AddByte(ref body,(byte)name.Length);
			AddLongAD(ref body,icb,2048);
			AddShort(ref body,0);
			AddBytes(ref body,name);
			AddZeros(ref body,FileIdentifierSize(name.Length) - 16 - body.Length);
			return MakeDescriptor(257,2,body,tagloc);
			}
		}
	}
