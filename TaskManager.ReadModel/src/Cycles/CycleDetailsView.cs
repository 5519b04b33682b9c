/*
 * User-scoped read-model view of a cycle. It holds its type, day-of-week and day or month
 * settings, interval, occurrence dates, named reminders and an optional due-date shift.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Cycles;

public class CycleDetailsView : IUserScopedView
{
    public string OwnerUserId { get; set; }
    public string Id { get; set; }
    public CycleType CycleType { get; set; }
    public IReadOnlyCollection<DayOfWeek> DaysOfWeek { get; set; }
    public bool? FirstDayOfMonth { get; set; }
    public bool? LastDayOfMonth { get; set; }
    public int? DayOfMonth { get; set; }
    public int? MonthOfYear { get; set; }
    public DateTime? NextOccurrenceDate { get; set; }
    public DateTime? CurrentOccurrenceDate { get; set; }
    public DateTime? IssueOccurrenceDate { get; set; }

    /// <summary>
    /// Reminder times keyed by string. Duplicate keys cannot exist.
    /// </summary>
    public Dictionary<string, DateTime> Reminders { get; set; }
    public int Interval { get; set; }
    public int? DueDateShift { get; set; }

    /// <summary>
    /// These get-only properties are never assigned, so they are always null.
    /// </summary>
    public string RelatedIssueId { get; }
    public string RelatedUserId { get; }
    public string RelatedProjectId { get; }
    public string RelatedWorkgroupId { get; }
    public string RelatedListName { get; }
    public string RelatedInboxItemId { get; }
    /// <summary>
    /// The view id is the cycle's Id, so both always match.
    /// </summary>
    public string ViewId => Id;
    public long Version { get; set; }
}
