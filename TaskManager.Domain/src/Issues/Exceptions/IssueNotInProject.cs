/*
 * Domain assertion exception for an issue that is not in a project, with a caller-supplied
 * message.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class IssueNotInProject : Exception, IDomainAssertionException
{
    public IssueNotInProject(string message) : base(message)
    {
    }
}
