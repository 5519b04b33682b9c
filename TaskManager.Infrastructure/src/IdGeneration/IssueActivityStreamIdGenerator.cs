/*
 * Derives an issue's activity stream id from the issue id plus ':ias'; it keeps no state, so the
 * same issue yields the same id.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueActivityStreamIdGenerator:IGenerateIssueActivityStreamId
{
    public Id<IssueActivityStream> GenerateForIssue(Id<Issue> issue)
    {
        return $"{issue}:ias";
    }
}
