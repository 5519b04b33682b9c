/*
 * Domain event recording that an issue became available, carrying the list assignation id and the
 * issue id.
 */
using System.Runtime.CompilerServices;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueListsAssignations.Events.IssueBecameAvailable;

public class IssueBecameAvailableV1 : DomainEvent, IChangeIssueNotifications
{
	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	/// <summary>
	/// The parameterless constructor is protected, so outside code creates the event through the
	/// two-id constructor or by reflection.
	/// </summary>
	protected IssueBecameAvailableV1()
	{
	}

	public IssueBecameAvailableV1(
		Id<IssueListsAssignation> id, 
		Id<Issue> issueId)
	{
		Id = id;
		IssueId = issueId;
	}

	/// <summary>
	/// Returns IssueId unchanged, exposing the issue id through a method as well as the property.
	/// </summary>
	public Id<Issue> GetIssueId() => IssueId;
}
