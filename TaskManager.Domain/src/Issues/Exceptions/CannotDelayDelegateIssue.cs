/*
 * Plain exception marked as a domain assertion, with a caller-supplied message that may be null.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CannotDelayDelegateIssue : Exception, IDomainAssertionException
{
    public CannotDelayDelegateIssue(string? message) : base(message)
    {
    }
}
