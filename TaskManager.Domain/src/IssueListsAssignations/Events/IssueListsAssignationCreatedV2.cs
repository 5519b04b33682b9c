/*
 * Second version of the stream-initializing list assignation event, adding the issue management
 * mode to the V1 ids. Only the protected constructor exists, so only subclasses or reflection can
 * create it.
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

public class IssueListsAssignationCreatedV2 : DomainEvent, IInitializeStream
{
	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public Id<User> OwnerId { get; protected set; }

	public ManagementMode Mode { get; protected set; }

	protected IssueListsAssignationCreatedV2()
	{
	}
}
