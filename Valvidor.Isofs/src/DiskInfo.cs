/*
 * Tracks the block cursor that layout tasks advance and counts layout passes. ImageSize can be
 * read only after exactly one NextPass call.
 */
using System;

namespace Valvidor.Isofs
	{
	class DiskInfo
		{
		private long m_current;
		private int m_pass;
		public readonly UInt16 BlockSize;
		public DiskInfo(long startblock,UInt16 size)
			{
			m_current = startblock;
			m_pass = 0;
			BlockSize = size;
			}
		public long CurrentBlock
			{
			get { return m_current; }
			set { m_current = value; }
			}
		public long ImageSize
			{
			get {
				if(m_pass != 1)
					throw new System.Exception("Cannot calcuate image size during first pass");
				return m_current;
				}
			}
		public void NextPass()
			{
			++m_pass;
			}
		}
	}
