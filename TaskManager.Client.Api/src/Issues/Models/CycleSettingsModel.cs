namespace TaskManager.Client.Api.Issues.Models;

/// <summary>
/// Recurrence rule; which of the nullable fields apply depends on CycleType.
/// </summary>
public class CycleSettingsModel
{
    /// <summary>
    /// Type of the cycle.
    /// </summary>
    public CycleType CycleType { get; set; }

    /// <summary>
    /// Days of the week.
    /// </summary>
    public IReadOnlyCollection<DayOfWeek>? DaysOfWeek { get; set; }

    /// <summary>
    /// First day of the month.
    /// </summary>
    public bool? FirstDayOfMonth { get; set; }

    /// <summary>
    /// Last day of the month.
    /// </summary>
    public bool? LastDayOfMonth { get; set; }

    /// <summary>
    /// Particular day of the month.
    /// </summary>
    public int? DayOfMonth { get; set; }

    /// <summary>
    /// Particular month of the year.
    /// </summary>
    public int? MonthOfYear { get; set; }

    /// <summary>
    /// Cycle interval.
    /// </summary>
    public int Interval { get; set; }

    /// <summary>
    /// Shift of the issue due date.
    /// </summary>
    public int? DueDateShift { get; set; }

    /// <summary>
    /// Whether the due date falls in a month.
    /// </summary>
    public bool? DueDateInAMonth { get; set; }
}
