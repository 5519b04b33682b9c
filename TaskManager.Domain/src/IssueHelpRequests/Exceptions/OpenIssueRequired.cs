/*
 * Invalid-operation error that RequestHelp throws when the issue is not Open. The message includes
 * the issue id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueHelpRequests.Exceptions;

public class OpenIssueRequired: InvalidOperation
{
    public OpenIssueRequired(Id<Issue> issueId) : base($"Issue {issueId} is not in Open state") { }
}
