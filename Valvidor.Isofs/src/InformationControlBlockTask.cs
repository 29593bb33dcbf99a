using System;

namespace Valvidor.Isofs
	{
	/// <summary>
	/// Writes the UDF file entry (tag 261) of a file or directory in one block: its ICB tag,
	/// attributes, dates and the short allocation descriptors of its content extents, whose
	/// locations count from the partition start.
	/// </summary>
	abstract class InformationControlBlockTask : UdfDescriptorTask
		{
		public enum ICBType
			{
			Directory = 4,
			File = 5
			}
		/// <summary>
		/// 0 for the root directory, from 16 up for the others.
		/// </summary>
		public long UniqueId;

		#region abstract interface
		protected abstract ICBType GetIcbType();
		protected abstract short GetStrategy();
		protected abstract short GetStrategyParameter();
		protected abstract short GetMaxEntries();
		protected abstract long GetInformationLength();
		protected abstract int GetContentExtentCount();
		protected abstract ExtentAd GetContentExtent(int which);
		protected abstract short GetLinkCount();
		protected abstract DateTime AccessDate(DiskImageCreator creator);
		protected abstract DateTime ModificationDate(DiskImageCreator creator);
		protected abstract DateTime AttributeDate(DiskImageCreator creator);
		#endregion

		public override bool Write(DiskImageCreator creator,DiskInfo info,IsoWriteStream strm)
			{
			byte[] buff = new byte[0];
			bool dir = GetIcbType() == ICBType.Directory;
			/*
			 * ICB tag: no prior entries, the strategy, the file type, no parent ICB and flags 0 for
			 * short allocation descriptors
			 */
			AddInt(ref buff,0);
			AddShort(ref buff,GetStrategy());
			AddShort(ref buff,GetStrategyParameter());
			AddShort(ref buff,GetMaxEntries());
			AddZeros(ref buff,1);
			AddByte(ref buff,(byte)GetIcbType());
			AddZeros(ref buff,6);
			AddShort(ref buff,0);
			// No user or group; read (and search for a directory) for everyone.
			AddInt(ref buff,-1);
			AddInt(ref buff,-1);
			AddInt(ref buff,dir ? 0x14a5 : 0x1084);
			AddShort(ref buff,GetLinkCount());
			AddZeros(ref buff,6);
			AddLong(ref buff,GetInformationLength());
			long blocks = 0;
			for(int i = 0 ; i < GetContentExtentCount() ; i++)
				blocks += GetContentExtent(i).Sectors;
			AddLong(ref buff,blocks);
			AddDateTime(ref buff,AccessDate(creator));
			AddDateTime(ref buff,ModificationDate(creator));
			AddDateTime(ref buff,AttributeDate(creator));
			AddInt(ref buff,1);
			AddZeros(ref buff,16);
			AddRegid(ref buff,RegIdType.DeveloperID_1);
			AddLong(ref buff,UniqueId);
			AddInt(ref buff,0);
			AddInt(ref buff,GetContentExtentCount() * 8);
			for(int i = 0 ; i < GetContentExtentCount() ; i++)
				{
				ExtentAd ad = GetContentExtent(i);
				AddInt(ref buff,(int)ad.Bytes);
				AddInt(ref buff,(int)ad.Location);
				}
			return WriteDescriptor(strm,261,2,buff);
			}
		}
	}
