/*
 * Command carrying the target issue id, the editing user's id and the new title;
 * IssueTitleValidator checks the title's length.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class EditIssueTitle : Command
{
    public Id<Domain.Issues.Issue> Id { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
    public string Title { get; set; }

    public EditIssueTitle() { }
}
