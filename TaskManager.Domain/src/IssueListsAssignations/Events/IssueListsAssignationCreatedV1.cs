/*
 * First version of the event that starts a list assignation stream, marked IInitializeStream,
 * holding the assignation, issue and owner ids.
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

public class IssueListsAssignationCreatedV1 : DomainEvent, IInitializeStream
{
	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public Id<User> OwnerId { get; protected set; }

	/// <summary>
	/// Only this protected constructor exists, so only subclasses or reflection can create the
	/// event.
	/// </summary>
	protected IssueListsAssignationCreatedV1()
	{
	}
}
