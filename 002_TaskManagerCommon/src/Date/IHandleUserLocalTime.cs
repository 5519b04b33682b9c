namespace TaskManager.Common.Date;

/// <summary>
/// Converts between UTC and the signed-in user's local time.
/// </summary>
public interface IHandleUserLocalTime
{
    DateTime LocalNow { get; }

    DateTime AdjustToLocalTime(DateTime utcDateTime);

    DateTime AdjustToUtc(DateTime localDateTime);
}
