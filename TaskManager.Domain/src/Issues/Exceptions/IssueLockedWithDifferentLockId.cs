/*
 * Domain assertion exception for an issue locked under another lock id, with a caller-supplied
 * message.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueLockedWithDifferentLockId : Exception, IDomainAssertionException
{
    public IssueLockedWithDifferentLockId(string message) : base(message)
    {
    }
}
