/*
 * Writes a date as yyyyMMddHHmmss digits in the invariant culture, without converting its time
 * zone.
 */
using System;
using System.Globalization;

namespace BLEExample.Helpers
{
    public static class ServerDateConverter
    {
        public static string ConvertDateToServerString(DateTime date)
        {
            return date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
