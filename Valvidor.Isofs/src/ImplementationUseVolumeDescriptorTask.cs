namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF implementation use volume descriptor (tag 4) with the logical volume information:
	/// its character set and identifier.
	/// </summary>
	class ImplementationUseVolumeDescriptorTask : SequencedUDFDescriptor
		{
		public ImplementationUseVolumeDescriptorTask(int seqno) : base(seqno)
			{
			}

		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			UpdatePercent(creator,info,strm);
			AddInt(ref buff,VolumeDescriptorSequenceNumber);
			AddRegid(ref buff,RegIdType.LVInfo);
			AddCharset(ref buff,OSTACompressedUnicode);
			AddDString(ref buff,creator.Settings.UdfSettings.VolumeIdentifier,128,16);
			// three empty lines of logical volume information
			AddZeros(ref buff,108);
			AddRegid(ref buff,RegIdType.DeveloperID_1);
			AddZeros(ref buff,128);
			return WriteDescriptor(strm,4,2,buff);
			}
		}
	}
