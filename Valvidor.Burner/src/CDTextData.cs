using System;
using System.Text;

namespace Valvidor.Burner
{
	/// <summary>
	/// The contents of one CD-Text field, as the bytes that go into its packs. Text is stored in
	/// ISO 8859-1, the character code the encoder declares.
	/// </summary>
	[Serializable]
	public abstract class CDTextData
	{
		protected static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		/// <summary>
		/// Adds bytes read from a pack; pos is the character position the pack gives.
		/// </summary>
		public abstract void AddData(byte pos, byte[] data);

		/// <summary>
		/// The bytes of the field, without the zero byte that ends it in the packs.
		/// </summary>
		public abstract byte[] Data
		{
			get;
		}

		public abstract int DataLength
		{
			get;
		}
	}
}
