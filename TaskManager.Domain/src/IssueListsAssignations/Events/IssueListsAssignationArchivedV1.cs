/*
 * Obsolete first version of the archive event for a list assignation stream. It implements
 * IArchiveStream, holding the stream id and version alongside a full set of assignation state. It
 * has no public constructor, so only subclasses or reflection can create it.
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

[Obsolete("Use IssueListsAssignationArchivedV2 instead")]
public class IssueListsAssignationArchivedV1 : DomainEvent, IArchiveStream
{
	public string StreamId { get; protected set; }

	public int Version { get; protected set; }

	public Id<IssueListsAssignation> Id { get; protected set; }

	public Id<Issue> IssueId { get; protected set; }

	public Id<User> OwnerUserId { get; protected set; }

	/// <summary>
	/// IsInitialized and ProcessedIssueChanges appear here but not in the V2 or V3 archive events.
	/// </summary>
	public bool IsInitialized { get; protected set; }

	public IssueListAssignationData ListAssignationData { get; protected set; }

	public HashSet<string> ProcessedIssueChanges { get; protected set; }

	public IEnumerable<string> AssignedLists { get; protected set; }

	public DateTime LastChangeDate { get; protected set; }

	public HashSet<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }

	protected IssueListsAssignationArchivedV1()
	{
	}
}
