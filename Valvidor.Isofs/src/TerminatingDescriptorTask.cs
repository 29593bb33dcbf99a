namespace Valvidor.Isofs
	{
	/// <summary>
	/// The UDF terminating descriptor (tag 8) that closes a descriptor sequence.
	/// </summary>
	class TerminatingDescriptorTask : UdfDescriptorTask
		{
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			AddZeros(ref buff,496);
			return WriteDescriptor(strm,8,2,buff);
			}
		}
	}
