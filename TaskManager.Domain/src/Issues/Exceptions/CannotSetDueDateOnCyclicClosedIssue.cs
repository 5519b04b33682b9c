/*
 * Domain assertion exception for due dates on closed cyclic issues, taking its whole message from
 * the caller.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CannotSetDueDateOnCyclicClosedIssue : Exception, IDomainAssertionException
{
    public CannotSetDueDateOnCyclicClosedIssue(string message) : base(message)
    {
    }
}
