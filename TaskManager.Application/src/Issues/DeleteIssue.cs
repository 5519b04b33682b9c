/*
 * Command to delete issue Id, acting as the user EditorId, whose issue-requester role the handler
 * looks up.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DeleteIssue : Command
{
    public Id<Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }
}
