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
public record IssueListsAssignationArchiveData(
		Id<IssueListsAssignation> Id,
		Id<Issue> IssueId,
		Id<User> OwnerUserId,
		IEnumerable<string> AssignedLists,
		DateTime LastChangeDate,
		HashSet<ProjectIssueLock> AlreadyDisposedLocks,
		ProjectIssueLock? ProjectLock,
		int Version);
