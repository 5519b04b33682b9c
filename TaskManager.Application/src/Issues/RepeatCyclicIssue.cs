/*
 * Command that repeats a cyclic issue for one cycle occurrence; RepetitionDate, when set, is
 * converted to the user's local time, and otherwise local now is used.
 */
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RepeatCyclicIssue : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<Cycle> CycleId { get; set; }
    public Id<User> EditorId { get; set; }
    public DateTime? RepetitionDate { get; set; }
}
