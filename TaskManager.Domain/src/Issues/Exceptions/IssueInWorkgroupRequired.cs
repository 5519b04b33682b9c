/*
 * Invalid-object-state error for an issue that is not in a workgroup, naming the issue id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueInWorkgroupRequired : InvalidObjectState
{
    public IssueInWorkgroupRequired(Id<Issue> issueId)
        : base($"Issue is not in workgroup {issueId}")
    {
    }
}
