/*
 * Lays out and writes a wrapped task count times, in back-to-back slots of equal size.
 */
namespace Valvidor.Isofs
	{
	class TaskRepeater : CreatorTask
		{
		private CreatorTask m_task;
		private int m_count;
		public TaskRepeater(CreatorTask task,int count)
			{
			m_task = task;
			m_count = count;
			}

		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			long save = info.CurrentBlock;
			if(!m_task.UpdateLayout(creator,info))
				return false;
			// Measures one copy by running the wrapped layout once, then reserves count-1 more
			// copies. A 1-block task with count 3 takes 3 blocks.
			m_task.BlockSize = info.CurrentBlock - save;
			info.CurrentBlock += m_task.BlockSize * (m_count - 1);
			return true;
			}
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			long curr_block = BlockAddress;
			for(int i = 0 ; i < m_count ; i++ )
				{
				// Copy i is written at this task's address plus i times the measured size.
				m_task.BlockAddress = curr_block;
				if(!m_task.Write(creator,info,strm))
					return false;
				curr_block += m_task.BlockSize;
				}
			return true;
			}
		}
	}
