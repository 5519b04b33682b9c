/*
 * Removes the editor's reminder from a recurring issue, both on the cycle the issue points to and
 * on the issue itself. The editor must be a collaborator. An issue without a cycle is left as it
 * is and nothing is saved, and otherwise the cycle is saved before the issue.
 */
namespace TaskManager.Application.Issues;

using TaskManager.Common;
using EventSourcing.Commands;
using Domain.Issues;
using Domain.Users;


public class RemoveCyclicIssueReminder : Command
{
    public Id<Issue> Id { get; set; }

    public Id<User> EditorId { get; set; }
}

public class RemoveCyclicIssueReminderHandler : IHandleCommand<RemoveCyclicIssueReminder>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICyclesRepository _cyclesRepository;
    private readonly Collaborators.ICollaboratorsRepository _collaboratorsRepository;
    private readonly IUserRolesRepository _userRoles;

    public RemoveCyclicIssueReminderHandler(
        IIssuesRepository issuesRepository,
        ICyclesRepository cyclesRepository,
        Collaborators.ICollaboratorsRepository collaboratorsRepository,
        IUserRolesRepository userRoles)
    {
        this._issuesRepository = issuesRepository;
        this._cyclesRepository = cyclesRepository;
        this._collaboratorsRepository = collaboratorsRepository;
        this._userRoles = userRoles;
    }

    public void Handle(RemoveCyclicIssueReminder command)
    {
        var issue = this._issuesRepository.GetById(command.Id);
        var collaborator = this._collaboratorsRepository.GetByUserId(command.EditorId);
        // Checked before any change. The cycle receives this collaborator, whereas the issue
        // receives the editor role from the user roles.
        Assert.ArgumentNotNull(collaborator, "editor");

        var editor = this._userRoles.GetIssueEditor(command.EditorId, command.Id);

        // Both removals happen only inside this branch, so either the cycle and the issue are both
        // updated or neither is.
        if (issue.CycleId.HasValue)
        {
            var cycle = this._cyclesRepository.GetById(issue.CycleId.Value);
            cycle.RemoveReminder(collaborator);
            this._cyclesRepository.Save(cycle, command);

            issue.RemoveReminder(editor);
            this._issuesRepository.Save(issue, command);
        }
    }
}
