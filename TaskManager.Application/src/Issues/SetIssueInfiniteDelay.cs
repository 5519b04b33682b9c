/*
 * Command to delay an issue with no end date, naming editor and issue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueInfiniteDelay : Command
{
    public Id<User> EditorId { get; set; }
    public Id<Issue> IssueId { get; set; }
}
