/*
 * Invalid-operation error reporting an invalid assignee invitation for the issue whose id is
 * written into the message.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class InvalidAssigneeInvitation : InvalidOperation
{
    public InvalidAssigneeInvitation(Id<Issue> issueId)
        : base($"Invalid assignee invitation for issue {issueId}")
    {
    }
}
