/*
 * Sets a reminder date on an issue. The handler loads the issue and rejects an editor who is not a
 * collaborator. It leaves an issue that belongs to a cycle untouched. Otherwise it sets the
 * reminder through the editor role from IUserRolesRepository and saves the issue with the command.
 */
using System;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueReminderDate : Command
{
    public Id<Domain.Issues.Issue> Id { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }

    public DateTime Reminder { get; set; }
    public DateTime? ReminderSetAt { get; set; }
}

public class SetIssueReminderDateHandler : IHandleCommand<SetIssueReminderDate>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
    private readonly IUserRolesRepository _userRoles;
    
    public SetIssueReminderDateHandler(IIssuesRepository issuesRepository,
                                       ICollaboratorsRepository collaboratorsRepository,
                                       IUserRolesRepository userRoles)
    {
        _issuesRepository = issuesRepository;
        _collaboratorsRepository = collaboratorsRepository;
        _userRoles = userRoles;
    }

    public void Handle(SetIssueReminderDate command)
    {
        var issue = _issuesRepository.GetById(command.Id);

        // This check runs before the cycle test, so an unknown editor fails even for an issue in a
        // cycle.
        Assert.ArgumentNotNull<ArgumentRequired>(_collaboratorsRepository.GetByUserId(command.EditorId), "editor");
        
        // An issue with a CycleId returns without any change, save or error.
        if (issue.CycleId != null)
        {
            return;
        }

        var editor = _userRoles.GetIssueEditor(command.EditorId, command.Id);
        issue.SetReminder(editor, command.Reminder);
        
        _issuesRepository.Save(issue, command);
    }
}
