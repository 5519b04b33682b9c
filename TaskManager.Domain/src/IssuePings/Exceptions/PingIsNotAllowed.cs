/*
 * Domain assertion exception raised when a ping is refused on an issue; its message embeds the
 * Value of the issue id.
 */
using System;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using IssueEntity = TaskManager.Domain.Issues.Issue;

namespace TaskManager.Domain.IssuePings.Exceptions;

public class PingIsNotAllowed : Exception, IDomainAssertionException
{
    public PingIsNotAllowed(Id<IssueEntity> issueId) : base($"Ping is not allowed on issue: {issueId.Value}")
    {
    }
}
