/*
 * Converts between a DateTime and the time span since a fixed UTC epoch; the input is converted to
 * UTC first, and the reverse conversion returns local time.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.GLib.Extensions {
    public static class DateTimeExtensions {
        private static readonly DateTime DorlerenEpoch = new DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);

        public static TimeSpan GetDorlerenTime(this DateTime dateTime) {
            return dateTime.ToUniversalTime().Subtract(DorlerenEpoch);
        }

        public static DateTime FromDorlerenTime(this TimeSpan dorlerenTime) {
            DateTime dateTime = DorlerenEpoch.Add(dorlerenTime);
            return dateTime.ToLocalTime();
        }
    }
}
