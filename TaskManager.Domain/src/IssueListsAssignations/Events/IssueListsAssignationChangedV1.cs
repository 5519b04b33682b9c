/*
 * Domain event recording a change to an issue's list assignation as the list names before and
 * after, together with the time of the change.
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

public class IssueListsAssignationChangedV1 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public IEnumerable<string> OldListNames { get; protected set; }

	public IEnumerable<string> NewListNames { get; protected set; }

	public DateTime ChangeTime { get; protected set; }

	protected IssueListsAssignationChangedV1()
	{
	}

	public IssueListsAssignationChangedV1(
		Id<IssueListsAssignation> id, 
		Id<Issue> issueId, 
		IEnumerable<string> oldListNames, 
		IEnumerable<string> newListNames, 
		DateTime changeTime)
	{
		// Both list sequences are assigned as passed in; this constructor neither enumerates nor
		// copies them.
		Id = id;
		IssueId = issueId;
		OldListNames = oldListNames;
		NewListNames = newListNames;
		ChangeTime = changeTime;
	}
}
