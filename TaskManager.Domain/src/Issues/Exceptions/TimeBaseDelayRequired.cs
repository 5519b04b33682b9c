/*
 * Domain assertion exception saying the issue named by its id has no time-based delay.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class TimeBaseDelayRequired : Exception, IDomainAssertionException
{
    public TimeBaseDelayRequired(Id<Issue> id) : base($"Issue {id} is not time base delayed")
    {
    }
}
