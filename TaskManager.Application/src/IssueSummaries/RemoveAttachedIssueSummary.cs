/*
 * Detaches a summary from its issue and deletes it. The handler resolves the editor's role for
 * that issue, loads the summary, detaches and deletes it, and then saves the summary with the
 * command.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueSummaries;

public class RemoveAttachedIssueSummary : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<IssueSummary> SummaryId { get; set; }
    public Id<User> EditorId { get; set; }
}

public class RemoveAttachedIssueSummaryHandler : IHandleCommand<RemoveAttachedIssueSummary>
{
    private readonly IIssueSummariesRepository _summaries;
    private readonly IUserRolesRepository _userRoles;

    public RemoveAttachedIssueSummaryHandler(IIssueSummariesRepository summaries, IUserRolesRepository userRoles)
    {
        _summaries = summaries;
        _userRoles = userRoles;
    }

    public void Handle(RemoveAttachedIssueSummary command)
    {
        // The role is resolved before any change, so if this lookup throws, nothing below runs and
        // nothing is saved.
        var editor = this._userRoles.GetIssueEditor(command.EditorId, command.IssueId);
        IssueSummary entity = this._summaries.GetById(command.SummaryId);

        // Detach runs before Delete, and the single Save below persists both changes together.
        entity.DetachIssue(editor);

        entity.Delete(command.EditorId);

        _summaries.Save(entity, command);
    }
}
