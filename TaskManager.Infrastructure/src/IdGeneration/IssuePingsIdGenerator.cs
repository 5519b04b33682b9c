/*
 * Derives an issue's pings id as the issue's Value plus ':ip'; the same issue gives the same id.
 */
using TaskManager.Common;
using TaskManager.Domain.IssuePings;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssuePingsIdGenerator : IGenerateIssuePingsId
{
    public Id<IssuePings> GenerateForIssue(Id<Issue> issueId)
    {
        return issueId.Value + ":ip";
    }
}
