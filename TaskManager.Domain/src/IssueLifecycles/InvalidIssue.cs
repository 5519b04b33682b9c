/*
 * Invalid-object-state exception whose message names the issue and the lifecycle that is judged
 * not valid for it.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueLifecycles;

public class InvalidIssue(Id<Issue> issue, Id<IssueLifecycle> lifecycleId) 
	: InvalidObjectState($"Lifecycle: {lifecycleId} is not valid for issue: {issue}")
{
}
