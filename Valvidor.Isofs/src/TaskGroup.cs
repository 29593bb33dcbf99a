using System.Collections.Generic;

namespace Valvidor.Isofs
	{
	/// <summary>
	/// Lays out and writes its tasks one after another, padded with zero blocks up to a minimum
	/// size; ExtentAd is the extent of the whole group once it is laid out, e.g. a UDF volume
	/// descriptor sequence that an anchor points to.
	/// </summary>
	class TaskGroup : CreatorTask
		{
		private IList<CreatorTask> m_tasks;
		private long m_min_blocks;
		public ExtentAd ExtentAd;
		public TaskGroup(long minblocks)
			{
			m_tasks = new List<CreatorTask>();
			m_min_blocks = minblocks;
			ExtentAd = ExtentAd.Empty;
			}
		public void Add(CreatorTask task)
			{
			m_tasks.Add(task);
			}

		public override bool UpdateLayout(DiskImageCreator creator,DiskInfo info)
			{
			long start = info.CurrentBlock;
			foreach(CreatorTask task in m_tasks)
				{
				task.BlockAddress = info.CurrentBlock;
				if(!task.UpdateLayout(creator,info))
					return false;
				task.BlockSize = info.CurrentBlock - task.BlockAddress;
				}
			if(info.CurrentBlock - start < m_min_blocks)
				info.CurrentBlock = start + m_min_blocks;
			ExtentAd = new ExtentAd(start,(info.CurrentBlock - start) * info.BlockSize);
			return true;
			}
		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			foreach(CreatorTask task in m_tasks)
				{
				if(!task.Write(creator,info,strm))
					return false;
				}
			// The blocks up to the minimum size are zeros.
			strm.WriteZeros((BlockAddress + BlockSize) * info.BlockSize - strm.Position);
			return true;
			}
		}
	}
