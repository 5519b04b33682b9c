/*
 * Domain event recording that the management mode of an issue's list assignation changed. It
 * carries the assignation id, the owner user id, the issue id and the new mode. The previous mode
 * is not stored, and the public constructor sets all four values once.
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

public class IssueManagementModeChangedV1 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<User> OwnerUserId { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public ManagementMode NewManagementMode { get; protected set; }

	protected IssueManagementModeChangedV1()
	{
	}

	public IssueManagementModeChangedV1(
		Id<IssueListsAssignation> id,
		Id<User> ownerUserId,
		Id<Issue> issueId,
		ManagementMode newManagementMode)
	{
		Id = id;
		OwnerUserId = ownerUserId;
		IssueId = issueId;
		NewManagementMode = newManagementMode;
	}
}
