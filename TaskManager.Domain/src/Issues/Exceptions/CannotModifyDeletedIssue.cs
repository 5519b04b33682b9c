/*
 * Domain assertion exception whose message appends the raw Value of the issue id rather than the
 * id object itself.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class CannotModifyDeletedIssue : Exception, IDomainAssertionException
{
    public CannotModifyDeletedIssue(Id<Issue> id) : base("Cannot modify deleted issue " + id.Value)
    {
    }
}
