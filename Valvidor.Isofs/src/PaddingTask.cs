namespace Valvidor.Isofs
	{
	/// <summary>
	/// Zero blocks up to a given block: the system area in front of the volume descriptors, or the
	/// gap in front of the UDF anchor at block 256.
	/// </summary>
	class PaddingTask : CreatorTask
		{
		private long m_to_block;
		public PaddingTask(long toblock)
			{
			m_to_block = toblock;
			}

		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			if(info.CurrentBlock < m_to_block)
				info.CurrentBlock = m_to_block;
			return true;
			}
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			strm.WriteZeros(BlockSize * info.BlockSize);
			return true;
			}
		}
	}
