/*
 * Handles removing an issue's reminder and, when the issue belongs to a cycle, the cycle's
 * reminder as well. The collaborator record is checked and then used for the cycle, while the
 * issue receives the editor role from user roles. The cycle is saved before the issue, and both
 * saves run without checking whether anything changed.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueReminderHandler : IHandleCommand<RemoveIssueReminder>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICyclesRepository _cyclesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
    private readonly IUserRolesRepository _userRoles;

    public RemoveIssueReminderHandler(IIssuesRepository issuesRepository, ICyclesRepository cyclesRepository,
        ICollaboratorsRepository collaboratorsRepository, IUserRolesRepository userRoles)
    {
        _issuesRepository = issuesRepository;
        _cyclesRepository = cyclesRepository;
        _collaboratorsRepository = collaboratorsRepository;
        _userRoles = userRoles;
    }

    public void Handle(RemoveIssueReminder command)
    {
        var issue = _issuesRepository.GetById(command.Id);

        var collaborator = _collaboratorsRepository.GetByUserId(command.EditorId);

        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, "editor");

        var editor = _userRoles.GetIssueEditor(command.EditorId, command.Id);

        // A null CycleId means the issue has no cycle, so only the issue's own reminder is
        // removed.
        if (issue.CycleId.HasValue)
        {
            var cycle = _cyclesRepository.GetById(issue.CycleId.Value);
            cycle.RemoveReminder(collaborator);
            _cyclesRepository.Save(cycle, command);    
        }

        issue.RemoveReminder(editor);
        _issuesRepository.Save(issue, command);
    }
}
