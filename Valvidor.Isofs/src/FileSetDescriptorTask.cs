namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF file set descriptor (tag 256) in the partition's first block: the file set's
	/// identifiers and the file entry of the root directory.
	/// </summary>
	class FileSetDescriptorTask : UdfDescriptorTask
		{
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			string volid = creator.Settings.UdfSettings.VolumeIdentifier;
			AddDateTime(ref buff,creator.Settings.UdfSettings.CreationDateTime);
			AddShort(ref buff,3);   /* interchange level */
			AddShort(ref buff,3);
			AddInt(ref buff,1);     /* character set list: CS0 */
			AddInt(ref buff,1);
			AddInt(ref buff,0);     /* file set number */
			AddInt(ref buff,0);     /* file set descriptor number */
			AddCharset(ref buff,OSTACompressedUnicode);
			AddDString(ref buff,volid,128,16);
			AddCharset(ref buff,OSTACompressedUnicode);
			AddDString(ref buff,volid,32,16);
			AddZeros(ref buff,32 + 32);     /* no copyright or abstract file */
			AddLongAD(ref buff,creator.RootDirectory.GetDirectoryLocation(DiskImageDirectory.DirectoryLocationType.UdfFileEntry).Location,info.BlockSize);
			AddRegid(ref buff,RegIdType.DomainID);
			AddZeros(ref buff,16 + 16 + 32);
			return WriteDescriptor(strm,256,2,buff);
			}
		}
	}
