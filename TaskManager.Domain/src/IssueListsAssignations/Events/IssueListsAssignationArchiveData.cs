/*
 * Holds the values of an assignation that an archive event carries. The constructor copies each
 * argument into a matching init-only property. Because it is a record, equality compares property
 * values, so the collection properties compare by reference.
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

/// <summary>
/// Snapshot of assignation state passed to the V3 archive event, so callers build one object
/// instead of passing nine constructor arguments.
/// </summary>
public record IssueListsAssignationArchiveData
{
	public IssueListsAssignationArchiveData(
		Id<IssueListsAssignation> listsAssignationId,
		Id<Issue> issueId,
		Id<User> ownerUserId,
		IEnumerable<string> assignedLists,
		DateTime lastChangeDate,
		HashSet<ProjectIssueLock> alreadyDisposedLocks,
		ProjectIssueLock? projectLock,
		int version)
	{
		Id = listsAssignationId;
		IssueId = issueId;
		OwnerUserId = ownerUserId;
		AssignedLists = assignedLists;
		LastChangeDate = lastChangeDate;
		AlreadyDisposedLocks = alreadyDisposedLocks;
		ProjectLock = projectLock;
		Version = version;
	}

	public Id<IssueListsAssignation> Id { get; init; }
	public Id<Issue> IssueId { get; init; }
	public Id<User> OwnerUserId { get; init; }
	/// <summary>
	/// The sequence is stored as passed, so a lazy query would be re-run on each enumeration.
	/// </summary>
	public IEnumerable<string> AssignedLists { get; init; }
	public DateTime LastChangeDate { get; init; }
	/// <summary>
	/// The caller's set is stored by reference, not copied, so later changes to it show here.
	/// </summary>
	public HashSet<ProjectIssueLock> AlreadyDisposedLocks { get; init; }
	/// <summary>
	/// Nullable, so readers must handle an assignation that has no project lock.
	/// </summary>
	public ProjectIssueLock? ProjectLock { get; init; }
	public int Version { get; init; }
}
