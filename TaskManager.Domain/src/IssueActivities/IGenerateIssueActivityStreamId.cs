/*
 * Derives an issue's activity stream id from the issue id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueActivities;

public interface IGenerateIssueActivityStreamId
{
    public Id<IssueActivityStream> GenerateForIssue(Id<Issue> issue);
}
