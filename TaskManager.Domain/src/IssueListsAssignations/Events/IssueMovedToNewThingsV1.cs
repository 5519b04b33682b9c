/*
 * Domain event recording that an issue was moved to new things for a list assignation. It has only
 * a protected constructor, so only subclasses or reflection can create it.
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

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class IssueMovedToNewThingsV1 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }
	
	public Id<Issue> IssueId { get; protected set; }

	protected IssueMovedToNewThingsV1()
	{
	}

	/// <summary>
	/// Returns IssueId unchanged.
	/// </summary>
	public Id<Issue> GetIssueId() => IssueId;
}
