/*
 * Gives assignee invitations ids through the user-scoped ordered base: the owner's user id, a
 * colon and the next number from the injected generator.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Issues.AssigneeInvitations;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueAssigneeInvitationIdGenerator : UserScopedOrderedIdGenerator<IssueAssigneeInvitation>, IGenerateIssueAssigneeInvitationId
{
    public IssueAssigneeInvitationIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner, idGenerator)
    {
    }
}
