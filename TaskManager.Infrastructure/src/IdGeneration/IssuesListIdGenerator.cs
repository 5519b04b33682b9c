/*
 * Builds issues list ids from the owner's user id and the list name rather than from a counter;
 * owner 'u1' with name 'work' gives 'u1:work'.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssuesListIdGenerator : UserScopedIdGenerator, IGenerateIssuesListId
{
    public IssuesListIdGenerator(UserProfile owner) : base(owner)
    {
    }

    public Id<IssuesList> GenerateUsingName(string listName)
    {
        return BuildUserOwnedId<IssuesList>(listName);
    }
}
