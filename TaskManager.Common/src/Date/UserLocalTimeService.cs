namespace TaskManager.Common.Date;

/// <summary>
/// The local API runs on the user's own device, so the user's local time is this machine's time zone.
/// </summary>
public class UserLocalTimeService : IHandleUserLocalTime
{
    public DateTime LocalNow => DateTime.Now;

    public DateTime AdjustToLocalTime(DateTime utcDateTime)
    {
        // Values of unspecified kind are taken as UTC.
        return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc), TimeZoneInfo.Local);
    }

    public DateTime AdjustToUtc(DateTime localDateTime)
    {
        // Values of unspecified kind are taken as the user's wall-clock time.
        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localDateTime, DateTimeKind.Unspecified), TimeZoneInfo.Local);
    }
}
