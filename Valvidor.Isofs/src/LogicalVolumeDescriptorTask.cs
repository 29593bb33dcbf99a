namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF logical volume descriptor (tag 6): 2048-byte blocks, the UDF domain, where the file
	/// set descriptor is, the integrity sequence, and one type 1 map onto partition 0.
	/// </summary>
	class LogicalVolumeDescriptorTask : SequencedUDFDescriptor
		{
		private TaskGroup m_integrity;
		public LogicalVolumeDescriptorTask(int seqno,TaskGroup integrity) : base(seqno)
			{
			m_integrity = integrity;
			}

		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			UpdatePercent(creator,info,strm);
			AddInt(ref buff,VolumeDescriptorSequenceNumber);
			AddCharset(ref buff,OSTACompressedUnicode);
			AddDString(ref buff,creator.Settings.UdfSettings.VolumeIdentifier,128,16);
			AddInt(ref buff,info.BlockSize);
			AddRegid(ref buff,RegIdType.DomainID);
			// the file set descriptor is the partition's first block
			AddLongAD(ref buff,0,info.BlockSize);
			AddInt(ref buff,6);     /* map table length */
			AddInt(ref buff,1);     /* number of partition maps */
			AddRegid(ref buff,RegIdType.DeveloperID_1);
			AddZeros(ref buff,128);
			AddExtentAD(ref buff,m_integrity.ExtentAd);
			AddByte(ref buff,1);
			AddByte(ref buff,6);
			AddShort(ref buff,1);   /* volume sequence number */
			AddShort(ref buff,0);   /* partition number */
			return WriteDescriptor(strm,6,2,buff);
			}
		}
	}
