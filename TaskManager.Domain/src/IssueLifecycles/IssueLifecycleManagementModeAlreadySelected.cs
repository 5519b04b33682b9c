/*
 * Invalid-object-state exception saying the requested issues management mode is already the one
 * selected for the given lifecycle.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueLifecycles;

public class IssueLifecycleManagementModeAlreadySelected(Id<IssueLifecycle> lifecycleId) 
	: InvalidObjectState($"Requested issues management mode already selected for lifecycle {lifecycleId}")
{
}
