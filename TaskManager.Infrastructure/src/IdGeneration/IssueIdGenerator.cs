/*
 * Makes issue ids through the user-scoped ordered base: the owner's user id, a colon, then the
 * next generated number.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.IdGeneration;
public class IssueIdGenerator : UserScopedOrderedIdGenerator<Issue>, IGenerateIssueId
{
    public IssueIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner, idGenerator)
    {
    }
}
