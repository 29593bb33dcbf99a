namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF partition descriptor (tag 5): partition 0, read-only, NSR02 contents, from the first
	/// block of the UDF file set up to the closing anchor.
	/// </summary>
	class PartitionDescriptorTask : SequencedUDFDescriptor
		{
		public PartitionDescriptorTask(int seqno) : base(seqno)
			{
			}

		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			UpdatePercent(creator,info,strm);
			AddInt(ref buff,VolumeDescriptorSequenceNumber);
			AddShort(ref buff,1);   /* allocated */
			AddShort(ref buff,0);   /* partition number */
			AddRegid(ref buff,RegIdType.NSR02);
			// No partition header: a read-only partition has no space tables.
			AddZeros(ref buff,128);
			AddInt(ref buff,1);     /* read-only access */
			AddInt(ref buff,(int)creator.PartitionStart);
			AddInt(ref buff,(int)creator.PartitionLength);
			AddRegid(ref buff,RegIdType.DeveloperID_1);
			AddZeros(ref buff,128 + 156);
			return WriteDescriptor(strm,5,2,buff);
			}
		}
	}
