using TaskManager.Common;

namespace TaskManager.Domain.Issues.AssigneeInvitations;

/// <summary>
/// Gives the id of a new IssueAssigneeInvitation; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateIssueAssigneeInvitationId : IGenerateEntityIdentifier
{
    public Id<IssueAssigneeInvitation> GenerateNext();
}
