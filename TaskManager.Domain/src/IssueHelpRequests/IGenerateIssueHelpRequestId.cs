/*
 * Derives the help-requests id of an issue from the issue id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueHelpRequests;

public interface IGenerateIssueHelpRequestId
{
    public Id<IssueHelpRequests> GenerateForIssue(Id<Issue> issue);
}
