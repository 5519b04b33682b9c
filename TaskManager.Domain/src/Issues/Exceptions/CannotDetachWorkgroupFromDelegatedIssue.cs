/*
 * Invalid-operation error refusing to detach a workgroup from a delegated issue, with the issue id
 * in the message.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CannotDetachWorkgroupFromDelegatedIssue : InvalidOperation
{
    public CannotDetachWorkgroupFromDelegatedIssue(Id<Issue> issueId)
        : base($"Cannot detach workgroup from delegated issue {issueId}")
    {
    }
}
