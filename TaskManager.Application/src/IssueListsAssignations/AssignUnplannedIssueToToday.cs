/*
 * Command payload naming the user and the issue whose unplanned list assignation should be moved
 * to today.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

public class AssignUnplannedIssueToToday : Command
{
    public Id<User> OwnerUserId { get; set; }
    public Id<Issue> IssueId { get; set; }
}
