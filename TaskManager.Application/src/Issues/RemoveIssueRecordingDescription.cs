/*
 * Command that names the issue whose recording description is cleared and the user who clears it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueRecordingDescription : Command
{
    public Id<Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }
}
