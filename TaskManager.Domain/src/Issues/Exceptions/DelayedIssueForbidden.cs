/*
 * Invalid-operation error whose fixed message refuses inviting an assignee to a delayed issue.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class DelayedIssueForbidden : InvalidOperation
{
    public DelayedIssueForbidden()
        : base("Cannot invite assignee to delayed issue")
    {
    }
}
