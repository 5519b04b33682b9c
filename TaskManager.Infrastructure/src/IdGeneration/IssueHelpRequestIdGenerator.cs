/*
 * Derives the help-requests id of an issue from the issue id plus ':ihr'; repeated calls give the
 * same id.
 */
using TaskManager.Common;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.IdGeneration;

public class IssueHelpRequestIdGenerator : IGenerateIssueHelpRequestId
{
    public Id<IssueHelpRequests> GenerateForIssue(Id<Issue> issue)
    {
        return $"{issue}:ihr";
    }
}
