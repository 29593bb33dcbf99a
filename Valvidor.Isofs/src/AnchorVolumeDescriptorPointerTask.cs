/*
 * Writes the anchor pointer for the UDF volume descriptor sequences. Layout reserves one block,
 * and Write fills it with the extents of the main and reserve sequences followed by 480 zero
 * bytes. The constructor leaves both TaskGroup fields null, so they must be assigned before Write
 * runs.
 */
namespace Valvidor.Isofs
	{
	class AnchorVolumeDescriptorPointerTask : SequencedUDFDescriptor
		{
		public TaskGroup MainVolumeDescriptorSequence;
		public TaskGroup ReserveVolumeDescriptorSequence;
		public AnchorVolumeDescriptorPointerTask(int seqno) : base(seqno)
			{
			MainVolumeDescriptorSequence = null;
			ReserveVolumeDescriptorSequence = null;
			}

		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			info.CurrentBlock += 1;
			return true;
			}
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			/*
			 * Update the percentage progress information
			 */
			byte[] buff = new byte[0];
			UpdatePercent(creator,info,strm);
			AddExtentAD(ref buff,MainVolumeDescriptorSequence.ExtentAd);
			AddExtentAD(ref buff,ReserveVolumeDescriptorSequence.ExtentAd);
			AddZeros(ref buff,480);
			return WriteDescriptor(strm,2,2,buff);
			}
		}
	}
