namespace TaskManager.ReadModel.Issues.Reminders;

/// <summary>
/// Source of "now" for the pending reminders query.
/// </summary>
public interface IProvidePendingRemindersQueryCurrentTime
{
    /// <summary>
    ///  Gets current date & time
    /// </summary>
    /// <returns>Timestamp in UTC time zone</returns>
    DateTime GetCurrentTime();
}
