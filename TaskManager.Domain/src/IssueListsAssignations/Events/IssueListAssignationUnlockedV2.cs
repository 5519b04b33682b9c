/*
 * Domain event recording that a list assignation was unlocked for an issue, with the same four
 * values as the lock event. A constructor overload can also take a source event.
 */
using System.Runtime.CompilerServices;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;
using TaskManager.Domain.Users;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class IssueListAssignationUnlockedV2 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }
	
	public Id<Issue> IssueId { get; protected set; }
	
	public Id<User> LockedBy { get; protected set; }
	
	public ProjectIssueLock Lock { get; protected set; }

	protected IssueListAssignationUnlockedV2()
	{
	}
	
	/// <summary>
	/// Chains to the four-argument constructor first, so the ids and the lock are set before the
	/// source event is passed to the inherited CloneCommonProperties.
	/// </summary>
	public IssueListAssignationUnlockedV2(
		Id<IssueListsAssignation> id,
		Id<Issue> issueId,
		Id<User> lockedBy,
		ProjectIssueLock projectIssueLock,
		IDomainEvent sourceEvent) : this(id, issueId, lockedBy, projectIssueLock) => CloneCommonProperties(sourceEvent);

	/// <summary>
	/// Sets all four values and does not call CloneCommonProperties.
	/// </summary>
	public IssueListAssignationUnlockedV2(
		Id<IssueListsAssignation> id,
		Id<Issue> issueId,
		Id<User> lockedBy,
		ProjectIssueLock projectIssueLock)
	{
		Id = id;
		IssueId = issueId;
		LockedBy = lockedBy;
		Lock = projectIssueLock;
	}
}
