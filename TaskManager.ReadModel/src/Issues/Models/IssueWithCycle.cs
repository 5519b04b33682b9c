/*
 * Plain data holder pairing an issue with a cycle and three optional dates; it carries no logic.
 */
namespace TaskManager.ReadModel.Issues.Models;

public class IssueWithCycle
{
    public string IssueId { get; set; }
    public string CycleId { get; set; }

    public DateTime? NextOccurenceDate { get; set; }

    public DateTime? IssueOccurrenceDate { get; set; }

    public DateTime? CurrentOccurrenceDate { get; set; }

}
