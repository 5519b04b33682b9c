/*
 * Exposes an issue's assignee invitation id, which may be null.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueAssigneeInvitation
{
    Id<IssueAssigneeInvitation>? AssigneeInvitationId { get; }
}
