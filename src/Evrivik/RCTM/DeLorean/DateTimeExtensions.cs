using System;
using System.Globalization;

namespace Evrivik.RCTM.DeLorean
{
    /// <summary>
    /// Dates kept as text in the saves: written and read back in the round-trip format, whatever the device's culture.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static string DateTime2String(this DateTime? dateTime)
        {
            return dateTime.HasValue ? dateTime.Value.ToString("o", CultureInfo.InvariantCulture) : string.Empty;
        }

        public static DateTime String2DateTime(this string dateTime)
        {
            return DateTime.Parse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
