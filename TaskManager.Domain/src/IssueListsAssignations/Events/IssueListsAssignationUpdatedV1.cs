/*
 * First version of the event recording an update to an issue's list assignation: the old and new
 * list names plus the individual assignation changes. The class itself is not obsolete, but its
 * only public constructor is, so new code that builds it gets a warning pointing to V2.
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

public class IssueListsAssignationUpdatedV1 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }
	
	public Id<Issue> IssueId { get; protected set; }
	
	public IEnumerable<string> OldListNames { get; protected set; }
	
	public IEnumerable<string> NewListNames { get; protected set; }
	
	public IEnumerable<IssueListsAssignationChange> AssignationChanges { get; protected set; }

	protected IssueListsAssignationUpdatedV1()
	{
	}
	
	/// <summary>
	/// Without the error flag the attribute produces only a compile-time warning; V2 adds
	/// LastChangeDate to these values.
	/// </summary>
	[Obsolete("Use IssueListsAssignationUpdatedV2")]
	public IssueListsAssignationUpdatedV1(
		Id<IssueListsAssignation> id,
		Id<Issue> issueId,
		IEnumerable<string> oldListNames, 
		IEnumerable<string> newListNames,
		IEnumerable<IssueListsAssignationChange> assignationChanges)
	{
		Id = id;
		IssueId = issueId;
		OldListNames = oldListNames;
		NewListNames = newListNames;
		AssignationChanges = assignationChanges;
	}
}
