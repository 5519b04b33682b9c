/*
 * Command carrying an issue id, the editor's user id and the new description text.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class EditIssueDescription : Command
{
    public Id<Issue> Id { get; set; }
    public Id<User> EditorId { get; set; }
    public string Description { get; set; }
}               
