namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF logical volume integrity descriptor (tag 9): a closed volume, the next unique id,
	/// the partition's size with no free space, and the numbers of files and directories.
	/// </summary>
	class LogicalVolumeIntegrityDescriptorTask : UdfDescriptorTask
		{
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			UpdatePercent(creator,info,strm);
			AddDateTime(ref buff,creator.Settings.UdfSettings.CreationDateTime);
			AddInt(ref buff,1);     /* close integrity */
			AddExtentAD(ref buff,ExtentAd.Empty);
			// the logical volume header: unique ids 0 and 16 up are given to the file entries
			AddLong(ref buff,16 + creator.RootDirectory.RecursiveTotalCount);
			AddZeros(ref buff,24);
			AddInt(ref buff,1);     /* number of partitions */
			AddInt(ref buff,46);    /* length of implementation use */
			AddInt(ref buff,0);     /* free space */
			AddInt(ref buff,(int)creator.PartitionLength);
			AddRegid(ref buff,RegIdType.DeveloperID_1);
			AddInt(ref buff,creator.RootDirectory.RecursiveFileCount);
			AddInt(ref buff,creator.RootDirectory.RecursiveDirectoryCount);
			AddShort(ref buff,UdfRevision);
			AddShort(ref buff,UdfRevision);
			AddShort(ref buff,UdfRevision);
			return WriteDescriptor(strm,9,2,buff);
			}
		}
	}
