/*
 * Converts between DateTime and whole Unix seconds, and parses "year/month/day hour:minute" text
 * in which hours past 23 roll into later days.
 */
namespace pelreria.MyCommon {
    using System;
    using System.Collections.Generic;

    public static class MyTime {
        public static readonly DateTime UnixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
        /// <summary>
        /// DateTimeをUnix時刻に変換
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static long ToUnixTime( DateTime dateTime ) {
            // A value of unspecified kind is treated as local time here. The cast then drops
            // fractional seconds by truncating toward zero.
            dateTime = dateTime.ToUniversalTime();
            return (long)( dateTime - UnixEpoch ).TotalSeconds;

        }

        public static DateTime FromUnixTime( long unixTime ) {
            // The result is given in local time, not UTC.
            return UnixEpoch.AddSeconds( unixTime ).ToLocalTime();
        }

        public static DateTime DateTimeParse( string datetimeStr ) {
            Dictionary<string, string> mc = MyRegex.MatchNamedCaptures( "(?<year>[0-9]+)[/-](?<mon>[0-9]+)[/-](?<day>[0-9]+) (?<hour>[0-9]+):(?<min>[0-9]+)", datetimeStr );
            if (mc == null) {
                throw new ArgumentException( "不正な形式" );
            }

            var year = int.Parse( mc["year"] );
            var mon = int.Parse( mc["mon"] );
            var day = int.Parse( mc["day"] );
            var hour = int.Parse( mc["hour"] );
            var min = int.Parse( mc["min"] );

            // Hour 25 with minute 30 yields 01:30 on the following day, because 25 / 24 adds one
            // day and 25 % 24 adds one hour. The DateTime constructor would reject an hour of 24
            // or more.
            if (hour >= 24) {
                var dt = new DateTime( year, mon, day );
                var addDay = hour / 24;

                return dt.AddDays( addDay ).AddHours( hour % 24 ).AddMinutes( min );
            } else {
                return new DateTime( year, mon, day, hour, min, 0 );
            }
        }
    }
}
