/*
 * Loads the issue, requires the editor to exist as a collaborator, resolves the editor's role on
 * the issue and asks the issue to deactivate its reminder.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DeactivateIssueReminderHandler(
    IIssuesRepository issues,
    ICollaboratorsRepository collaborators,
    IUserRolesRepository userRoles)
    : IHandleCommand<DeactivateIssueReminder>
{
    public void Handle(DeactivateIssueReminder command)
    {
        var issue = issues.GetById(command.IssueId);
        Assert.ArgumentNotNull<ArgumentRequired>(collaborators.GetByUserId(command.EditorId), "collaborator");
        var userRole = userRoles.GetIssueEditor(command.EditorId, command.IssueId);
        var changed = issue.DeactivateReminder(userRole);
        // DeactivateReminder reports whether anything changed, and the issue is saved only then,
        // so a call that changes nothing writes nothing.
        if (changed)
        {
            issues.Save(issue, command);
        }
    }
}
