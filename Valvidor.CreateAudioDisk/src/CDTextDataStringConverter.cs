/*
 * Converts between plain text and CDTextDataString for the property grid. A string coming in
 * becomes a new CDTextDataString, and a request for a string gives the value's ToString. Other
 * types go to TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Valvidor.CreateAudioDisk
{
    /// <summary>
    /// Lets the property grid show and edit a CDTextDataString as plain text.
    /// </summary>
    class CDTextDataStringConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Any string, including an empty one, makes a value; the genre converter overrides
            // this step.
            if (value is string)
            {
                return new Valvidor.Burner.CDTextDataString((string)value);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // A null value shows as empty text, so an unset field gives a blank cell instead
                // of an error.
                return value == null ? string.Empty : value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
