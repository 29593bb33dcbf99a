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
		}
	}
