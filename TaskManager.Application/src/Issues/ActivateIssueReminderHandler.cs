/*
 * Activates a user's issue reminder in response to an ActivateIssueReminder command, then records
 * the activation in the issue's activity stream. The handler loads the issue and requires a
 * collaborator record for the current profile's user. It acts only when the issue holds a reminder
 * for the command's user with exactly the requested date. When the domain call reports a change,
 * the issue is saved first and then the activity stream, both with the command.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Application.Issues;

public class ActivateIssueReminderHandler : IHandleCommand<ActivateIssueReminder>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly UserProfile _userScope;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueActivityStreamRepository _activityStreams;

    public ActivateIssueReminderHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators, 
        UserProfile userScope, IUserRolesRepository userRoles, IIssueActivityStreamRepository activityStreams)
    {
        this._issues = issues;
        this._collaborators = collaborators;
        _userScope = userScope;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
    }

    public void Handle(ActivateIssueReminder command)
    {
        var issue = this._issues.GetById(command.IssueId);

        // The collaborator lookup uses the profile's user, not command.UserId, and is asserted to
        // exist before any reminder is read.
        Assert.ArgumentNotNull<ArgumentRequired>(this._collaborators.GetByUserId(this._userScope.UserId), "editor");

        if (issue.Reminders.TryGetValue(command.UserId, out var reminder))
        {
            // A missing reminder for the user, or any date mismatch, ends the handler without
            // saving anything.
            if (reminder.ReminderDate == command.ReminderDate)
            {
                var editor = _userRoles.GetIssueEditor(_userScope.UserId, command.IssueId);
                // Nothing is saved or logged when ActivateReminder returns false.
                if (issue.ActivateReminder(editor, reminder))
                {
                    _issues.Save(issue, command);

                    var stream = _activityStreams.GetForIssue(command.IssueId);
                    stream.AddReminderActivated(command.UserId);
                    _activityStreams.Save(stream, command);
                }
            }
        }
    }
}
