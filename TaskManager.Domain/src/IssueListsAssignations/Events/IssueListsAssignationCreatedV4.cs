/*
 * Current stream-initializing event for a list assignation, holding its id, the issue, the owner,
 * the management mode, an optional project lock and an optional cycle id. One constructor sets
 * these values. The other does the same and then takes shared properties from a source event.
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
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Projects;

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class IssueListsAssignationCreatedV4 : DomainEvent, IInitializeStream
{
	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public Id<User> OwnerId { get; protected set; }

	public ManagementMode Mode { get; protected set; }

	/// <summary>
	/// Lock and CycleId have public setters and may be null.
	/// </summary>
	public ProjectIssueLock? Lock { get; set; }

	public Id<Cycle>? CycleId { get; set; }

	protected IssueListsAssignationCreatedV4()
	{
	}

	public IssueListsAssignationCreatedV4(
		Id<IssueListsAssignation> id, 
		Id<Issue> issueId,
		Id<User> ownerId,
		ManagementMode mode,
		ProjectIssueLock? @lock,
		Id<Cycle>? cycleId)
	{
		Id = id;
		IssueId = issueId;
		OwnerId = ownerId;
		Mode = mode;
		Lock = @lock;
		CycleId = cycleId;
	}

	public IssueListsAssignationCreatedV4(
		Id<IssueListsAssignation> id, 
		Id<Issue> issueId,
		Id<User> ownerId,
		ManagementMode mode,
		ProjectIssueLock? @lock,
		Id<Cycle>? cycleId,
		DomainEvent @event) : this(id, issueId, ownerId, mode, @lock, cycleId)
	{
		// Called after the chained constructor has set all six values.
		CloneCommonProperties(@event);
	}
}
