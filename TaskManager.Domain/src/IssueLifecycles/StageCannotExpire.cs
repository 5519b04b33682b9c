/*
 * Invalid-object-state exception saying the given lifecycle stage cannot expire; the message shows
 * the stage through its ToString text.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueLifecycles;

public class StageCannotExpire(Id<IssueLifecycle> lifecycleId, IssueLifecycleStage stage) 
	: InvalidObjectState($"Lifecycle {lifecycleId} stage ({stage.ToString()}) cannot expire")
{
}
