/*
 * Obsolete unlock event with no public constructor, so only subclasses or reflection can create
 * it. Its attribute points to the V2 event.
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

[Obsolete("Use IssueListAssignationUnlockedV2 instead")]
public class IssueListAssignationUnlockedV1 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }
	
	public Id<Issue> IssueId { get; protected set; }
	
	public Id<User> LockedBy { get; protected set; }
	
	public ProjectIssueLock Lock { get; protected set; }

	/// <summary>
	/// MarkedAsNewThing exists only in this version; the V2 unlock event has no such flag.
	/// </summary>
	public bool MarkedAsNewThing { get; protected set; }

	protected IssueListAssignationUnlockedV1()
	{
	}
}
