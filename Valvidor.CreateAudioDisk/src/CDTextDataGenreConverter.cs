using System;
using System.ComponentModel;
using System.Globalization;
using Valvidor.Burner;

namespace Valvidor.CreateAudioDisk
{
    /// <summary>
    /// Lets the property grid pick a CDTextDataGenre from the list of genres by name. No genre
    /// (null) shows as empty text, and empty text gives no genre; other text throws.
    /// Showing a value as text is the text converter's.
    /// </summary>
    class CDTextDataGenreConverter : CDTextDataStringConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null || value.Equals(string.Empty))
            {
                return null;
            }

            int code = Array.IndexOf(CDTextDataGenre.GenreNames, value as string);
            if (code < 0)
            {
                throw GetConvertFromException(value);
            }
            return new CDTextDataGenre((ushort)code, string.Empty);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Every genre but code 0, which means that the field is not used.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            CDTextDataGenre[] genres = new CDTextDataGenre[CDTextDataGenre.GenreNames.Length - 1];

            for (int i = 0; i < genres.Length; i++)
            {
                genres[i] = new CDTextDataGenre((ushort)(i + 1), string.Empty);
            }
            return new StandardValuesCollection(genres);
        }
    }
}
