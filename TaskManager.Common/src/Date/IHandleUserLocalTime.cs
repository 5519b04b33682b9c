namespace TaskManager.Common.Date;

/// <summary>
/// The user's clock: the current local time and conversions between UTC and the user's local time.
/// </summary>
public interface IHandleUserLocalTime
{
    DateTime LocalNow { get; }

    DateTime AdjustToLocalTime(DateTime utcDateTime);

    DateTime AdjustToUtc(DateTime localDateTime);
}
