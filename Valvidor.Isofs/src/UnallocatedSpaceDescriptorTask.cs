namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF unallocated space descriptor (tag 7); the image has no unallocated extents.
	/// </summary>
	class UnallocatedSpaceDescriptorTask : SequencedUDFDescriptor
		{
		public UnallocatedSpaceDescriptorTask(int seqno) : base(seqno)
			{
			}

		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			UpdatePercent(creator,info,strm);
			AddInt(ref buff,VolumeDescriptorSequenceNumber);
			AddInt(ref buff,0);
			return WriteDescriptor(strm,7,2,buff);
			}
		}
	}
