using System;

namespace Valvidor.Burner
{
	/// <summary>
	/// The genre field: a genre code, stored high byte first, followed by optional text.
	/// </summary>
	[Serializable]
	public class CDTextDataGenre : CDTextData
	{
		/// <summary>
		/// The genre codes' names, indexed by code.
		/// </summary>
		public static readonly string[] GenreNames =
		{
			"Not Used", "Not Defined", "Adult Contemporary", "Alternative Rock", "Childrens Music",
			"Classical", "Contemporary Christian", "Country", "Dance", "Easy Listening", "Erotic",
			"Folk", "Gospel", "Hip Hop", "Jazz", "Latin", "Musical", "New Age", "Opera", "Operetta",
			"Pop Music", "Rap", "Reggae", "Rock Music", "Rhythm & Blues", "Sound Effects",
			"Spoken Word", "World Music"
		};

		ushort m_genre;
		string m_text;

		public CDTextDataGenre(ushort genre, string text)
		{
			m_genre = genre;
			m_text = text;
		}

		public ushort Genre
		{
			get
			{
				return m_genre;
			}
		}

		/// <summary>
		/// The genre's name, or its code when it has none.
		/// </summary>
		public override string ToString()
		{
			return m_genre < GenreNames.Length ? GenreNames[m_genre] : m_genre.ToString();
		}

		public override void AddData(byte pos, byte[] data)
		{
			byte[] all = new byte[DataLength + data.GetLength(0)];

			Data.CopyTo(all, 0);
			data.CopyTo(all, DataLength);
			m_genre = (ushort)(all[0] << 8 | all[1]);
			m_text = Latin1.GetString(all, 2, all.GetLength(0) - 2);
		}

		public override byte[] Data
		{
			get
			{
				byte[] text = Latin1.GetBytes(m_text);
				byte[] data = new byte[text.GetLength(0) + 2];

				data[0] = (byte)(m_genre >> 8);
				data[1] = (byte)m_genre;
				text.CopyTo(data, 2);
				return data;
			}
		}

		public override int DataLength
		{
			get
			{
				return Data.GetLength(0);
			}
		}
	}
}
