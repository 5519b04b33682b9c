/*
 * Invalid-operation error saying that only the assignee may set a delay on the issue named by its
 * id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class OnlyAssigneeCanSetDelay : InvalidOperation
{
    public OnlyAssigneeCanSetDelay(Id<Issue> id)
        : base($"Only assignee can set delay in issue {id}")
    {
    }
}
