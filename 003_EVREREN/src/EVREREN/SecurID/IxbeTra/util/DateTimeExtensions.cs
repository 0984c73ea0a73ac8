using System;

namespace EVREREN.SecurID.IxbeTra.util;

/// <summary>
/// The epoch has Kind Utc, but arithmetic on DateTime ignores Kind, so callers must pass UTC values
/// for the results to be true epoch offsets.
/// </summary>
internal static class DateTimeExtensions
{
    public static readonly DateTime DateTimeEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private static readonly int BCDTIME_CENTURY = 0;
    private static readonly int BCDTIME_YEAR = 1;
    private static readonly int BCDTIME_MONTH = 2;
    private static readonly int BCDTIME_DAY = 3;
    private static readonly int BCDTIME_HOUR = 4;
    private static readonly int BCDTIME_MINUTE = 5;
    private static readonly int BCDTIME_SECOND = 6;
    private static readonly int BCDTIME_HUNDREDTH = 7;

    /// <summary>
    /// Convert this instance of DateTime to a bcd time representation
    /// </summary>
    /// <param name="dateTime">this instance of DateTime</param>
    /// <param name="bcdLen">the desired length of the output</param>
    /// <returns>byte array of length bcdLen</returns>
    public static byte[] ToBCD(this DateTime dateTime, int bcdLen)
    {
        // bcdLen selects how many fields are filled, in the order century, year, month, day, hour,
        // minute, second, hundredth.
        if (bcdLen <= 0 || bcdLen > 8)
            throw new ArgumentException("Argument must between 1 and 8", "bcdLen");

        byte[] bcdTime = new byte[bcdLen];
        // Example: 2024-03-05 with bcdLen 4 gives 0x20 0x24 0x03 0x05.
        bcdTime[BCDTIME_CENTURY] = ByteToBCD((byte)(dateTime.Year / 100));
        if (bcdLen - 1 == BCDTIME_CENTURY)
            return bcdTime;

        bcdTime[BCDTIME_YEAR] = ByteToBCD((byte)(dateTime.Year % 100));
        if (bcdLen - 1 == BCDTIME_YEAR)
            return bcdTime;

        bcdTime[BCDTIME_MONTH] = ByteToBCD((byte)(dateTime.Month));
        if (bcdLen - 1 == BCDTIME_MONTH)
            return bcdTime;

        bcdTime[BCDTIME_DAY] = ByteToBCD((byte)(dateTime.Day));
        if (bcdLen - 1 == BCDTIME_DAY)
            return bcdTime;

        bcdTime[BCDTIME_HOUR] = ByteToBCD((byte)(dateTime.Hour));
        if (bcdLen - 1 == BCDTIME_HOUR)
            return bcdTime;

        bcdTime[BCDTIME_MINUTE] = ByteToBCD((byte)(dateTime.Minute));
        if (bcdLen - 1 == BCDTIME_MINUTE)
            return bcdTime;

        bcdTime[BCDTIME_SECOND] = ByteToBCD((byte)(dateTime.Second));
        if (bcdLen - 1 == BCDTIME_SECOND)
            return bcdTime;

        bcdTime[BCDTIME_HUNDREDTH] = ByteToBCD((byte)(dateTime.Millisecond / 10));
        return bcdTime;
    }

    /// <summary>
    /// Convert a byte to a bcd representation
    /// </summary>
    /// <param name="val">the byte value</param>
    /// <returns>a byte value of val</returns>
    private static byte ByteToBCD(byte val)
    {
        // Valid only for values 0 to 99. For example, 45 becomes 0x45; values of 100 or more
        // overflow the high nibble.
        return (byte)(((val / 10) << 4) | (val % 10));
    }

    /// <summary>
    /// Round this instance of DateTime to a multiple of a specified interval
    /// </summary>
    /// <param name="dateTime">this instance of DateTime</param>
    /// <param name="interval">a value between 1 and 60</param>
    /// <returns>DateTime rounded to a multiple of interval</returns>
    public static DateTime Round(this DateTime dateTime, int interval)
    {
        // Rounding is always downward, to a multiple counted from the epoch. For example, 125
        // seconds with an interval of 60 gives 120.
        if (interval <= 0)
            throw new ArgumentException("Argument must between 1 and 60", "interval");

        int ticksToAdd = (dateTime.GetSecondsSinceEpoch() / interval) * interval;
        return DateTimeEpoch.AddSeconds(ticksToAdd);
    }

    /// <summary>
    /// Get the number of seconds since epoch represented by this instance of DateTime
    /// </summary>
    /// <param name="dateTime">this instance of DateTime</param>
    /// <returns>seconds since epoch</returns>
    public static int GetSecondsSinceEpoch(this DateTime dateTime)
    {
        // Truncates to whole seconds as an int, which overflows for dates after early 2038.
        return (int)(dateTime - DateTimeEpoch).TotalSeconds;
    }

    /// <summary>
    /// Get the number of milliseconds since epoch represented by this instance of DateTime
    /// </summary>
    /// <param name="dateTime">this instance of DateTime</param>
    /// <returns>milliseconds since epoch</returns>
    public static long GetMillisecondsSinceEpoch(this DateTime dateTime)
    {
        return (long)(dateTime - DateTimeEpoch).TotalMilliseconds;
    }
}
