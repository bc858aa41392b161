/*
 * Converts between Unix timestamps and DateTime, picking seconds or milliseconds by digit count or
 * a length argument. It also measures absolute differences in a chosen unit and builds a
 * time-based order number. The timestamp overloads of dtTimeSpan decode their inputs through
 * dtUnix2DateTime before delegating to the DateTime overload.
 */
using System;

namespace RensaTro.UserAccount.BrileZo.ApiSign
{
    public class TimeHelper
    {
        /// <summary>
        /// unix时间戳转DateTime
        /// </summary>
        /// <param name="dtUnix"></param>
        /// <returns></returns>
        public static DateTime dtUnix2DateTime(long dtUnix)
        {
            DateTime nullValue = DateTime.MinValue;
            string len = dtUnix.ToString();
            // The digit count picks the unit: 1700000000 has 10 digits and is read as seconds, 13
            // digits as milliseconds; any other length, including a minus sign, returns
            // DateTime.MinValue.
            if (len.Length == 10)
            {
                // DateTimeOffset.DateTime has Unspecified kind, which ToLocalTime treats as UTC,
                // so the result is local time.
                nullValue = DateTimeOffset.FromUnixTimeSeconds(dtUnix).DateTime.ToLocalTime();
            }
            else if (len.Length == 13)
            {
                nullValue = DateTimeOffset.FromUnixTimeMilliseconds(dtUnix).DateTime.ToLocalTime();
            }
            return nullValue;
        }

        /// <summary>
        /// DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"> DateTime时间格式</param>
        /// <param name="len"> Unix时间戳格式长度</param>
        /// <returns>Unix时间戳格式</returns>
        public static long DtDateTime2Unix(DateTime time, int len = 10)
        {
            long result = 0;
            // A Utc time gets offset zero, while Local or Unspecified times take the local offset.
            DateTimeOffset date = new DateTimeOffset(time);
            // Only 10 selects seconds; every other length, not just 13, yields milliseconds.
            if (len == 10)
            {
                result = (int)date.ToUnixTimeSeconds();
            }
            else
            {
                result = date.ToUnixTimeMilliseconds();
            }
            return result;
        }

        /// <summary>
        /// DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="len"> Unix时间戳格式长度</param>
        /// <returns>Unix时间戳格式</returns>
        public static long DtDateTime2Unix(int len = 10)
        {
            long result = 0;
            if (len == 10)
            {
                // Same conversion as above, applied to the current time.
                result = (int)DateTimeOffset.Now.ToUnixTimeSeconds();
            }
            else
            {
                result = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }
            return result;
        }

        /// <summary>
        /// unix时间戳相差时间 返回差距时间格式
        /// </summary>
        /// <param name="firUnix"></param>
        /// <param name="secUnix"></param>
        /// <param name="f">日：D/d 时：H/h 分：M/m  秒：S/s</param>
        /// <returns></returns>
        public static long dtTimeSpan(long firUnix, long secUnix, string f = "M")
        {
            // An undecodable timestamp becomes DateTime.MinValue, which makes the difference span
            // almost the whole calendar.
            DateTime firTime = dtUnix2DateTime(firUnix);
            DateTime secTime = dtUnix2DateTime(secUnix);

            return dtTimeSpan(firTime, secTime, f);
        }

        /// <summary>
        /// unix时间戳相差时间 返回差距时间格式
        /// </summary>
        /// <param name="dtUnix"></param>
        /// <param name="secTime"></param>
        /// <param name="f">日：D/d 时：H/h 分：M/m  秒：S/s</param>
        /// <returns></returns>
        public static long dtTimeSpan(long dtUnix, DateTime secTime, string f = "M")
        {
            return dtTimeSpan(dtUnix2DateTime(dtUnix), secTime, f);
        }

        /// <summary>
        /// 时间相差时间 返回差距时间格式
        /// </summary>
        /// <param name="firTime"></param>
        /// <param name="secTime"></param>
        /// <param name="f">日：D/d 时：H/h 分：M/m  秒：S/s</param>
        /// <returns></returns>
        public static long dtTimeSpan(DateTime firTime, DateTime secTime, string f = "M")
        {
            // Duration makes the span absolute, so swapping the two arguments gives the same
            // result.
            TimeSpan ts1 = new TimeSpan(firTime.Ticks);
            TimeSpan ts2 = new TimeSpan(secTime.Ticks);
            TimeSpan ts = ts1.Subtract(ts2).Duration();
            double result = 0;
            // The unit letter is case-insensitive, "M" means minutes rather than months, and
            // unknown letters fall back to minutes.
            switch (f.ToUpper())
            {
                case "D":
                    result = ts.TotalDays;
                    break;
                case "M":
                    result = ts.TotalMinutes;
                    break;
                case "H":
                    result = ts.TotalHours;
                    break;
                case "S":
                    result = ts.TotalSeconds;
                    break;
                default:
                    result = ts.TotalMinutes;
                    break;
            }

            // Convert.ToInt64 rounds to the nearest whole number with ties going to even, so 90
            // seconds in minutes (1.5) gives 2, and 150 seconds (2.5) also gives 2.
            return Convert.ToInt64(result);
        }

        public static string GenerateOrderNo()
        {
            Random r = new Random();
            // Fourteen timestamp digits followed by an unpadded number from 0 to 998, so the
            // result is 15 to 17 characters long; a new Random is created for each call.
            return string.Format("{0}{1}", DateTime.Now.ToString("yyyyMMddHHmmss"), r.Next(999));
        }
    }
}
