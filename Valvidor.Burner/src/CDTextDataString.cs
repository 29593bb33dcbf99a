using System;

namespace Valvidor.Burner
{
	/// <summary>
	/// A text field such as a title or a performer's name.
	/// </summary>
	[Serializable]
	public class CDTextDataString : CDTextData
	{
		string m_text;

		public CDTextDataString()
		{
			m_text = string.Empty;
		}

		public CDTextDataString(string text)
		{
			m_text = text;
		}

		public override string ToString()
		{
			return m_text;
		}

		public override void AddData(byte pos, byte[] data)
		{
			m_text += Latin1.GetString(data);
		}

		public override byte[] Data
		{
			get
			{
				return Latin1.GetBytes(m_text);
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
