/*
 * Obsolete second version of the list assignation archive event, implementing IArchiveStream.
 * Compared with V1 it has no IsInitialized or ProcessedIssueChanges. Like V1, it has only a
 * protected constructor.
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

[Obsolete("Use IssueListsAssignationArchivedV3 instead")]
public class IssueListsAssignationArchivedV2 : DomainEvent, IArchiveStream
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
	/// ListAssignationData is dropped in V3, which stores a nullable ProjectLock instead.
	/// </summary>
	public IssueListAssignationData ListAssignationData { get; protected set; }

	protected IssueListsAssignationArchivedV2()
	{
	}
}
