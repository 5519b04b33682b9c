/*
 * Obsolete third version of the stream-initializing list assignation event, adding an optional
 * project issue lock to the V2 values. It has only a protected constructor.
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

[Obsolete]
public class IssueListsAssignationCreatedV3 : DomainEvent, IInitializeStream
{
	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public Id<User> OwnerId { get; protected set; }

	public ManagementMode Mode { get; protected set; }

	/// <summary>
	/// Unlike the other properties, Lock has a public setter.
	/// </summary>
	public ProjectIssueLock? Lock { get; set; }

	protected IssueListsAssignationCreatedV3()
	{
	}
}
