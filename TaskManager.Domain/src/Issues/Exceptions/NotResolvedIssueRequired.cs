/*
 * Invalid-operation error with a fixed message requiring an issue that is not resolved.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class NotResolvedIssueRequired : InvalidOperation
{
    public NotResolvedIssueRequired()
        : base("Not resolved issue required")
    {
    }
}
