/*
 * Converts a card's integer State to a bool for a one-way binding; ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BLEExample.Helpers.Converters
{
    /// <summary>
    /// True for a revoked card (State 2).
    /// </summary>
    public class IntCredentailStateToVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes directly, so a null value or a number boxed as another type throws instead
            // of giving false.
            return (int)value == 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
