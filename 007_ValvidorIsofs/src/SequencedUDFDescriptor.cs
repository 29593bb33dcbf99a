namespace Valvidor.Isofs
	{
	/// <summary>
	/// A UDF descriptor of the volume descriptor sequence, which records its sequence number.
	/// </summary>
	abstract class SequencedUDFDescriptor : UdfDescriptorTask
		{
		public readonly int VolumeDescriptorSequenceNumber;
		public SequencedUDFDescriptor(int seqno)
			{
			VolumeDescriptorSequenceNumber = seqno;
			}

		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			info.CurrentBlock += 1;
			return true;
			}
		}
	}
