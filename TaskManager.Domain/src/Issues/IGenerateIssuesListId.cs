/*
 * Derives an issues list id from the list's name.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Issues;

public interface IGenerateIssuesListId : IGenerateEntityIdentifier
{
    public Id<IssuesList> GenerateUsingName(string listName);
}
