/*
 * Converts between a count of seconds since 1970-01-01 00:00 UTC and DateTime, with both methods
 * measuring from the same UTC epoch.
 */
using System;

namespace ObriNo.Business.Extensions
{
    /// <summary>
    /// Расширения для <see cref="DateTime"/>, позволяющие производить преобразования в формат "UnixTime"
    /// </summary>
    public static class DateTimeExtensions
    {
        #region Методы расширения

        /// <summary>
        /// Получить дату (формат даты UnixTime)
        /// </summary>
        /// <param name="unixTime">UnixTime</param>
        /// <returns>Дата в формате <see cref="DateTime"/> </returns>
        public static DateTime FromUnixTime(this long unixTime)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The result has Kind Utc. For example, 86400 gives 1970-01-02 00:00 UTC, and a
            // negative count gives a date before the epoch.
            return epoch.AddSeconds(unixTime);
        }

        /// <summary>
        /// Получить дату в формате Unix
        /// </summary>
        /// <param name="date">Текущая дата</param>
        /// <returns>Число </returns>
        public static long ToUnixTime(this DateTime date)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The subtraction compares ticks only, so a Local date is counted as if it were UTC.
            // Convert.ToInt64 rounds fractional seconds to the nearest whole number, with halves
            // to even, so 2.5 s gives 2.
            return Convert.ToInt64((date - epoch).TotalSeconds);
        }

        #endregion
    }
}
