/*
 * Describes a run of 2048-byte sectors by its start location and its length in bytes.
 */
namespace Valvidor.Isofs
	{
	[System.Serializable]
	public class ExtentAd
		{
		public static ExtentAd Empty = new ExtentAd(0,0);
		public long Bytes;
		public long Location;

		public ExtentAd(long location,long length)
			{
			Bytes = length;
			Location = location;
			}
		public long Sectors
			{
			get {
				// Rounds up: 4097 bytes gives 2 with remainder 1, so the result is 3.
				long ret = Bytes / 2048;
				if((Bytes % 2048) != 0)
					ret++;
				return ret;
				}
			}
		}
	}
