/*
 * Turns an integer e-mail validation code into the Spanish message shown for the e-mail field, for
 * one-way bindings only, since ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BLEExample.Helpers.Converters
{
    /// <summary>
    /// The e-mail error text of a TypeError code: 1 wrong format, 2 missing.
    /// </summary>
    public class IntToEmailErrorStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value, or a number boxed as another type, throws here.
            switch ((int)value)
            {
                case 1:
                    return "Formato de correo incorrecto";
                case 2:
                    return "Falta el correo";
                default:
                    // Code 0 and every code other than 1 or 2 give empty text, which clears the
                    // message.
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
