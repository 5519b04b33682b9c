/*
 * Makes issue summary ids through the user-scoped ordered base: the owner's user id, a colon, then
 * the next number from the injected generator.
 */
using TaskManager.Application;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.IssueSummaries;

namespace TaskManager.Infrastructure.IdGeneration;
public class IssueSummaryIdGenerator : UserScopedOrderedIdGenerator<IssueSummary>, IGenerateIssueSummaryId
{
    public IssueSummaryIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) 
        : base(owner,idGenerator)
    {
    }
}
