/*
 * Tracks which named lists one issue appears on for one owning user, together with the project
 * lock held on it, as an event-sourced aggregate. Commands build events and pass them to Apply,
 * and fields are assigned only inside the private When handlers. The replay constructor hands
 * stored events to the base. TryUpdateListsAssignation is the main path: it snapshots the issue,
 * reconciles the lock, then diffs the computed list names against AssignedLists ignoring case.
 * Archive folds all state into one event whose handler restores every field.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueListsAssignations.Events;
using TaskManager.Domain.IssueListsAssignations.Events.IssueBecameAvailable;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueListsAssignations.Exceptions;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.IssuesManagementModes.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.IssueListsAssignations;

public class IssueListsAssignation : EventSourcedEntity<IssueListsAssignation>, IAggregateRoot
{
	/// <summary>
	/// Null means no lock is held. It is set by Locked and LockReplaced, cleared by Unlocked, and
	/// restored by Archived.
	/// </summary>
	private ProjectIssueLock? _lock;
	
	public override Id<IssueListsAssignation> Id {
		get;
		protected set;
	}

	private Id<Issue> IssueId { get; set; }
	
	private Id<User> OwnerUserId { get; set; }
	
    /// <summary>
    /// Starts as an empty list on creation and is replaced wholesale by each Updated or Archived
    /// event.
    /// </summary>
    public IEnumerable<string> AssignedLists { get; protected set; } = null!;

	public DateTime LastChangeDate { get; protected set; }

	/// <summary>
	/// A null mode provider falls back to Simple. The issue is passed both as the lock provider and
	/// as the cycle provider, so a null issue fails the constructor's lock assertion.
	/// </summary>
	public static IssueListsAssignation Create(Id<IssueListsAssignation> id, Id<Issue> issueId, Id<User> userId, 
		IProvideIssuesManagementMode mode, IIssue issue)
	{
		return new IssueListsAssignation(id, issueId, userId, mode?.CurrentManagementMode ?? ManagementMode.Simple,
			issue, issue);
	}

	private IssueListsAssignation(Id<IssueListsAssignation> id, Id<Issue> issueId, Id<User> userId,
		ManagementMode mode, IProvideIssueLockInfo @lock, IProvideCycleInfo cycleInfo)
	{
		Assert.True<ArgumentRequired>(@lock != null, nameof(@lock));
		Apply(new IssueListsAssignationCreatedV4(id, issueId, userId, mode, @lock?.ProjectLock, cycleInfo?.CycleId));
	}

	/// <summary>
	/// Holds locks that were released or replaced, so Unlock can ignore a repeat release. Field
	/// initializers run before the base constructor, so the set already exists while replayed
	/// events are handled.
	/// </summary>
	private HashSet<ProjectIssueLock> _alreadyDisposedLocks = [];

	public IssueListsAssignation(IEnumerable<IEvent> events, int streamVersion) 
		: base(events, streamVersion)
	{
	}

	/// <summary>
	/// Only the identity fields and an empty list set are taken from the creation event.
	/// </summary>
	private void When(IssueListsAssignationCreatedV4 issueListsAssignationCreated)
	{
		Id = issueListsAssignationCreated.Id;
		IssueId = issueListsAssignationCreated.IssueId;
		OwnerUserId = issueListsAssignationCreated.OwnerId;
		AssignedLists = new List<string>();
	}

	private void When(IssueListsAssignationUpdatedV2 issueListsAssignationUpdated)
	{
		LastChangeDate = issueListsAssignationUpdated.LastChangeDate;
		AssignedLists = issueListsAssignationUpdated.NewListNames;
	}

	private void When(IssueBecameAvailableV1 issueBecameAvailable)
	{
	}

	private void When(IssueMovedToNewThingsV1 issueMovedToNewThings)
	{
	}

	/// <summary>
	/// The mode is not stored on the aggregate, so the requested mode is passed straight into the
	/// list recalculation, with the owner acting as editor.
	/// </summary>
	public void ChangeManagementMode(ManagementMode requestedMode, IIssue issue, IssueLifecycleStage stage,
		IIssueAssigneeInvitation? assigneeInvitation, DateTime changeTime)
	{
		Apply(new IssueManagementModeChangedV1(Id, OwnerUserId, IssueId, requestedMode));
		TryUpdateListsAssignation(OwnerUserId, requestedMode, issue, stage, assigneeInvitation, changeTime);
	}

	private void When(IssueManagementModeChangedV1 managementModeChanged)
	{
	}

	/// <summary>
	/// Always emits both events with an empty new set, even if AssignedLists is already empty. The
	/// lock is left untouched.
	/// </summary>
	public IssueListsAssignationChange MarkIssueRemoved(DateTime removedAt)
	{
		var oldLists = AssignedLists;
		var newLists = Enumerable.Empty<string>();
		Apply(new IssueListsAssignationChangedV1(Id, IssueId, oldLists, newLists, removedAt));
		
		var changeData = new IssueListsAssignationChange(oldLists, newLists, removedAt);
		Apply(new IssueListsAssignationUpdatedV2(Id, IssueId, oldLists, changeData.NewLists, [changeData], removedAt));

		return changeData;
	}

	private void When(IssueListAssignationDataChangedV1 listAssignationDataChanged)
	{
	}

	private void When(DraftUnmarkedV1 draftUnmarked)
	{
	}

	/// <summary>
	/// Reapplying the same lock does nothing; applying a different lock while one is held throws.
	/// </summary>
	private void Lock(Id<User> editorId, ProjectIssueLock projectIssueLock)
	{
		if (_lock == projectIssueLock)
			return;
		
		Assert.False<InvalidOperation>(_lock != null,
			$"Lock {_lock} already applied on {Id}, cannot apply lock {projectIssueLock}");
		
		Apply(new IssueListAssignationLockedV1(Id, IssueId, editorId, projectIssueLock));
	}

	/// <summary>
	/// With no lock held, releasing a lock found in the disposed set is a no-op, and releasing any
	/// other lock throws. With a lock held, only that same lock may release it.
	/// </summary>
	private void Unlock(Id<User> editorId, DateTime unlockedDate, ProjectIssueLock projectIssueLock)
	{
		if (_lock == null)
		{
			if (_alreadyDisposedLocks.Contains(projectIssueLock))
				return;
			
			throw new InvalidOperation($"No lock applied, cannot unlock {Id} using lock {projectIssueLock}");
		}
		
		Assert.True<InvalidOperation>(_lock == projectIssueLock, 
			$"Cannot unlock using lock {projectIssueLock}, lock {_lock} was applied");

		Apply(new IssueListAssignationUnlockedV2(Id, IssueId, editorId, projectIssueLock));
	}

	/// <summary>
	/// Cases: holding A while the issue has A does nothing. Holding A while the issue has B emits
	/// LockReplaced, after which the held lock is B and A is disposed. Holding A while the issue
	/// has no lock unlocks A as the owner. Holding nothing while the issue has A locks A. The
	/// replace and lock branches need lockedBy to be non-null.
	/// </summary>
	private void RefreshIssueLockState(ProjectIssueLock? issueProjectLock, 
		Id<User>? lockedBy)
	{
		bool requiresLock = issueProjectLock != null;
		if (_lock != null)
		{
			if (requiresLock)
			{
				if (_lock == issueProjectLock)
					return;
				
				Apply(new IssueListAssignationLockReplacedV1(Id, IssueId, lockedBy.Value,
					_lock.Value, issueProjectLock.Value));
				return;
			}
			
			Unlock(OwnerUserId, ApplicationTime.UtcNow, _lock.Value);
			return;
		}
		
		if(requiresLock)
			Lock(lockedBy!.Value, issueProjectLock!.Value);
	}

	private void When(IssueListAssignationLockedV1 issueListAssignationLocked)
	{
		_lock = issueListAssignationLocked.Lock;
	}

	private void When(IssueListAssignationUnlockedV2 issueListAssignationUnlocked)
	{
		_lock = null;
		_alreadyDisposedLocks.Add(issueListAssignationUnlocked.Lock);
	}
	
	private void When(IssueListAssignationLockReplacedV1 lockReplaced)
	{
		_lock = lockReplaced.CurrentLock;
		_alreadyDisposedLocks.Add(lockReplaced.PreviousLock);
	}
	
	private void When(IssueRemovedFromNewThingsV1 issueRemovedFromNewThings)
	{
	}

	private void When(IssueListsAssignationChangedV1 listsAssignationChanged)
	{
	}

	private void When(IssueChangeProcessedV2 issueEventProcessed)
	{
	}
	
	/// <summary>
	/// Captures current lists, lock, disposed locks and UnmutatedVersion in one event.
	/// </summary>
	public void Archive()
	{
		Apply(new IssueListsAssignationArchivedV3(new IssueListsAssignationArchiveData(Id, IssueId, OwnerUserId, 
			AssignedLists, LastChangeDate, _alreadyDisposedLocks, _lock, UnmutatedVersion)));
	}
	
	private void When(IssueListsAssignationArchivedV3 issueListsAssignationArchived)
	{
		Id = issueListsAssignationArchived.Id;
		IssueId = issueListsAssignationArchived.IssueId;
		OwnerUserId = issueListsAssignationArchived.OwnerUserId;
		AssignedLists = issueListsAssignationArchived.AssignedLists;
		LastChangeDate = issueListsAssignationArchived.LastChangeDate;
		_lock = issueListsAssignationArchived.ProjectLock;
		// Adopts the archived set instance itself rather than merging it into the existing one.
		_alreadyDisposedLocks = issueListsAssignationArchived.AlreadyDisposedLocks;
	}

	/// <summary>
	/// Example: old lists [Inbox, Mine] and computed lists [mine, Today] give added [Today] and
	/// removed [Inbox]; Mine against mine counts as unchanged. The event stores the computed names,
	/// so AssignedLists becomes [mine, Today].
	/// </summary>
	public IssueListsAssignationChange? TryUpdateListsAssignation(Id<User> editorId, ManagementMode managementMode, 
		IIssue issue, IssueLifecycleStage stage, IIssueAssigneeInvitation? assigneeInvitation, DateTime changeTime)
	{
		var issueData = BuildIssueListData(issue, managementMode, assigneeInvitation);
		
		// Captured before the refresh, so becameAvailable is true only when a lock is released,
		// not when it is replaced.
		bool wasLocked = _lock != null;

		bool becameAvailable = false;
		RefreshIssueLockState(issue.ProjectLock, editorId);
		if (wasLocked && _lock == null)
			becameAvailable = true;
		
		// Copied because AssignedLists is replaced once the Updated event is applied; the lazy
		// Except results are enumerated by Any before that happens.
		var oldLists = AssignedLists.ToList();
		var issueLists = IssuesListsFilters.GetListsNames(issueData, OwnerUserId, stage, assigneeInvitation);
		var newListNames = issueLists.ListNames.Except(oldLists, StringComparer.OrdinalIgnoreCase);
		var oldListNames = oldLists.Except(issueLists.ListNames, StringComparer.OrdinalIgnoreCase);

		// If the sets are equal ignoring case, no Updated event is emitted and the stored casing
		// is kept, but a released lock still yields IssueBecameAvailable.
		if (!newListNames.Any() && !oldListNames.Any())
		{
			if (becameAvailable)
				Apply(new IssueBecameAvailableV1(Id, IssueId));
			
			return null;
		}
		
		// The event carries the full new set, which the When handler puts in AssignedLists.
		Apply(new IssueListsAssignationUpdatedV2(Id, IssueId, oldLists, issueLists.ListNames,
			[new IssueListsAssignationChange(oldLists, issueLists.ListNames, changeTime)], changeTime));
		
		if (becameAvailable)
			Apply(new IssueBecameAvailableV1(Id, IssueId));

		// A separate instance with the same contents as the change stored inside the event.
		return new IssueListsAssignationChange(oldLists, issueLists.ListNames, changeTime);
	}

	#region Utility
	
	/// <summary>
	/// Takes the caller's management mode rather than the issue's; the invitation id comes from the
	/// issue's pending invitation.
	/// </summary>
	private IssueListData BuildIssueListData(IIssue issue, ManagementMode managementMode, 
		IIssueAssigneeInvitation? assigneeInvitation)
	{
		var listData = new IssueListData
		{
			RequesterId = issue.RequesterId,
			AssigneeId = issue.AssigneeId,
			AssigneeInvitationId = issue.PendingAssigneeInvitationId,
			IsDeleted = issue.IsDeleted,
			ManagementMode = managementMode,
			State = issue.State,
			Delay = issue.Delay,
			CycleId = issue.CycleId,
			IsLocked = issue.IsLocked,
			ProjectLock = issue.ProjectLock
		};
		
		return listData;
	}

	#endregion

	#region IssueListData

	/// <summary>
	/// A private value snapshot handed to IssuesListsFilters.GetListsNames through
	/// IProvideIssueListData.
	/// </summary>
	private struct IssueListData : IProvideIssueListData
	{
		public Id<User> AssigneeId { get; set; }

		public IssueState State { get; set; }

		public Delay Delay { get; set; }
		
		public bool IsDeleted { get; set; }

		public Id<Cycle>? CycleId { get; set; }
		
		public Id<User> RequesterId { get; set; }

		public ManagementMode ManagementMode { get; set; }

		public bool IsLocked { get; set; }

		public ProjectIssueLock? ProjectLock { get; set; }

		public Id<IssueAssigneeInvitation>? AssigneeInvitationId { get; set; }
	}

	#endregion
}
