/*
 * Domain event recording that a list assignation was locked for an issue, holding the assignation
 * id, the issue id, the user who locked it and the project issue lock. The public constructor sets
 * all four values once. Because the setters and the empty constructor are protected, only
 * subclasses can change the values afterwards.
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

public class IssueListAssignationLockedV1 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }
	
	public Id<Issue> IssueId { get; protected set; }
	
	public Id<User> LockedBy { get; protected set; }
	
	public ProjectIssueLock Lock { get; protected set; }

	protected IssueListAssignationLockedV1()
	{
	}

	public IssueListAssignationLockedV1(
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
