/*
 * Gathers what a ping request needs: the issue, its pending assignee, and the collaborators who
 * ping and are pinged.
 */
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.Issues.Providers;

namespace TaskManager.Domain.IssuePings;

public interface IRequestPingIssueCollaborator
{
    IIssue Issue { get; }
    IProvideIssuePendingAssignee IssuePendingAssignee { get; }
    ICollaborator PingingUser { get; }
    ICollaborator PingedUser { get; }
}
