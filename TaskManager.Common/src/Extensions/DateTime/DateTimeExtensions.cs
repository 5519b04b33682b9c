namespace TaskManager.Common.Extensions.DateTime;

public static class DateTimeExtensions
{
    /// <summary>
    /// Milliseconds since 1970-01-01 UTC; values of unspecified kind are taken as UTC.
    /// </summary>
    public static long ToUnixTimestampInMilliseconds(this System.DateTime dateTime)
    {
        var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : System.DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        return new DateTimeOffset(utc).ToUnixTimeMilliseconds();
    }
}
