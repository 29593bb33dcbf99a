using System;

namespace Valvidor.Burner
{
	/// <summary>
	/// One CD-Text field of the disk or of a track: its type, the language block it belongs to
	/// and its contents.
	/// </summary>
	[Serializable]
	public class CDTextField
	{
		/// <summary>
		/// The field types, valued as their pack types.
		/// </summary>
		public enum TextFieldType : byte
		{
			Title = 0x80,
			Performer = 0x81,
			Songwriter = 0x82,
			Composer = 0x83,
			Arranger = 0x84,
			Message = 0x85,
			Genre = 0x87
		};

		TextFieldType m_type;
		byte m_language_index;
		CDTextData m_data;

		public CDTextField(TextFieldType type, byte language_index, CDTextData data)
		{
			m_type = type;
			m_language_index = language_index;
			m_data = data;
		}

		public TextFieldType Type
		{
			get
			{
				return m_type;
			}
		}

		/// <summary>
		/// The index of the field's language among the disk's languages (DiskBurnImage.AddCDTextLanguage).
		/// </summary>
		public byte LanguageIndex
		{
			get
			{
				return m_language_index;
			}
		}

		public CDTextData Data
		{
			get
			{
				return m_data;
			}
		}
	}
}
