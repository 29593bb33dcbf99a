/*
 * Writes one block: a zero byte, the name written with a length of 5, a one byte and 2041 zero
 * bytes. These add up to 2048 bytes, the single block that UpdateLayout reserves.
 */
using System.Text;

namespace Valvidor.Isofs
	{
	class NamedDescriptor : CreatorTask
		{
		string m_name;
		public NamedDescriptor(string name)
			{
			m_name = name;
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
			UpdatePercent(creator,info,strm);
			strm.WriteUint8(0);
			strm.WriteString(Encoding.ASCII,m_name,5);
			strm.WriteUint8(1);
			strm.WriteZeros(2041);
			return true;
			}
		}
	}
