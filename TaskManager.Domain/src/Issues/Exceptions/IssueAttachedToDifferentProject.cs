/*
 * Domain assertion exception for an issue tied to a different project, with a caller-supplied
 * message.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueAttachedToDifferentProject : Exception, IDomainAssertionException
{
    public IssueAttachedToDifferentProject(string message) : base(message)
    {
    }
}
