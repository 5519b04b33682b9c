/*
 * Domain assertion exception with a fixed message saying no cycle is attached to the issue.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CycleNotAttachedToIssue : Exception, IDomainAssertionException
{
    public CycleNotAttachedToIssue()
        : base("Cycle isn't attached to issue")
    {
    }
}
