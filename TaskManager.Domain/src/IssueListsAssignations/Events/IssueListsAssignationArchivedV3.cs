/*
 * Current archive event for a list assignation stream, implementing IArchiveStream. It is filled
 * from an IssueListsAssignationArchiveData snapshot. A second constructor also takes shared
 * properties from another domain event.
 */
using System.Runtime.CompilerServices;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueListsAssignations.Events;

public class IssueListsAssignationArchivedV3 : DomainEvent, IArchiveStream
{
	public string StreamId { get; protected set; }

	public int Version { get; protected set; }

	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public Id<User> OwnerUserId { get; protected set; }

	public IEnumerable<string> AssignedLists { get; protected set; }

	public DateTime LastChangeDate { get; protected set; }

	public HashSet<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }

	/// <summary>
	/// Null whenever the snapshot's ProjectLock is null.
	/// </summary>
	public ProjectIssueLock? ProjectLock { get; protected set; }

	protected IssueListsAssignationArchivedV3()
	{
	}

	public IssueListsAssignationArchivedV3(IssueListsAssignationArchiveData data)
	{
		// StreamId and Id both come from data.Id; StreamId is its explicit string conversion, so
		// StreamId always matches the string form of Id.
		StreamId = (string)data.Id;
		Version = data.Version;
		Id = data.Id;
		IssueId = data.IssueId;
		OwnerUserId = data.OwnerUserId;
		AssignedLists = data.AssignedLists;
		LastChangeDate = data.LastChangeDate;
		ProjectLock = data.ProjectLock;
		AlreadyDisposedLocks = data.AlreadyDisposedLocks;
	}

	public IssueListsAssignationArchivedV3(
		IssueListsAssignationArchiveData data,
		DomainEvent @event) : this(data)
	{
		// Runs after the data constructor has set every property, then passes the event to the
		// inherited CloneCommonProperties.
		CloneCommonProperties(@event);
	}
}
