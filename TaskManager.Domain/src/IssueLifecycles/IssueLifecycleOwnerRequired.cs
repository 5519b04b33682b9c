/*
 * Invalid-object-state exception whose message says the given user is not an owner of the given
 * lifecycle.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueLifecycles;

public class IssueLifecycleOwnerRequired(Id<User> userId, Id<IssueLifecycle> lifecycleId) 
	: InvalidObjectState($"User {userId} is not an owner of lifecycle {lifecycleId}")
{
}
