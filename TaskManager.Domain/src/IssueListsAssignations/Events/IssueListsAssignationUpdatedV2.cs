/*
 * Second version of the list assignation update event. It keeps the V1 old and new list names and
 * assignation changes, and adds LastChangeDate. One constructor sets the values directly; the
 * other also takes a source event whose shared properties are cloned after the values are set.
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

public class IssueListsAssignationUpdatedV2 : DomainEvent
{
	public Id<IssueListsAssignation> Id { get; protected set; }
	
	public Id<Issue> IssueId { get; protected set; }
	
	public IEnumerable<string> OldListNames { get; protected set; }
	
	public IEnumerable<string> NewListNames { get; protected set; }
	
	public IEnumerable<IssueListsAssignationChange> AssignationChanges { get; protected set; }
	
	public DateTime LastChangeDate { get; protected set; }

	protected IssueListsAssignationUpdatedV2()
	{
	}

	public IssueListsAssignationUpdatedV2(
		Id<IssueListsAssignation> id,
		Id<Issue> issueId,
		IEnumerable<string> oldListNames,
		IEnumerable<string> newListNames,
		IEnumerable<IssueListsAssignationChange> assignationChanges,
		DateTime occuredAt,
		IDomainEvent sourceEvent) : this(id, issueId, oldListNames, newListNames, assignationChanges, occuredAt)
	{
		// The occuredAt argument becomes LastChangeDate through the chained constructor; cloning
		// runs only after all six values are set.
		CloneCommonProperties(sourceEvent);
	}

	public IssueListsAssignationUpdatedV2(
		Id<IssueListsAssignation> id,
		Id<Issue> issueId,
		IEnumerable<string> oldListNames,
		IEnumerable<string> newListNames,
		IEnumerable<IssueListsAssignationChange> assignationChanges,
		DateTime lastChangeDate)
	{
		Id = id;
		IssueId = issueId;
		OldListNames = oldListNames;
		NewListNames = newListNames;
		AssignationChanges = assignationChanges;
		LastChangeDate = lastChangeDate;
	}

	/// <summary>
	/// Returns IssueId unchanged.
	/// </summary>
	public Id<Issue> GetIssueId() => IssueId;
}
