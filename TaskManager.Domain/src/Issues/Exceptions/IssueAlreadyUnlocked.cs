/*
 * Domain assertion exception for an issue that is already unlocked; the caller supplies the
 * message.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueAlreadyUnlocked : Exception, IDomainAssertionException
{
    public IssueAlreadyUnlocked(string message) : base(message)
    {
    }
}
