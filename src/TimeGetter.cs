using System;

public static class TimeGetter
{
    /// <summary>Local time in epoch milliseconds.</summary>
    public static long SystemTime
    {
        get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
    }
}
