/*
 * Domain assertion exception built from the raw Value of the issue id, reporting that the issue is
 * still locked.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class UnlockedIssueRequired : Exception, IDomainAssertionException
{
    public UnlockedIssueRequired(Id<Issue> issueId)
        : base("Issue " + issueId.Value + " is still locked")
    {
    }
}
