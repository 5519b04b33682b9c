/*
 * Models a task issue as an event-sourced aggregate. Each public command checks its preconditions
 * with Assert calls, then records one or more events through Apply, and the private When handlers
 * are where the fields actually change. Commands often apply several events in a row, and later
 * steps read fields that earlier events have already changed; for example, ChangeWorkgroup relies
 * on DetachWorkgroup clearing WorkgroupId before AttachWorkgroup checks it. Comments and checklist
 * items are child entities built from their creation events and handed their later events
 * dynamically, and their MutatingEvents are merged into the issue's. State is the tail of a
 * history list that Reopen walks backwards, and Archive packs the whole projection into one event
 * whose handler rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Extensions.DynamicExtensions;
using TaskManager.Common.Extensions.Enum;
using TaskManager.Common.Types;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Issues.Checklists.Events;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Issues.Events.ActivitiesSeen;
using TaskManager.Domain.Issues.Events.AttachmentAdded;
using TaskManager.Domain.Issues.Events.AttachmentMarkedUploaded;
using TaskManager.Domain.Issues.Events.AttachmentRemoved;
using TaskManager.Domain.Issues.Events.DelayRemoved;
using TaskManager.Domain.Issues.Events.DelaySet;
using TaskManager.Domain.Issues.Events.DueDateRemoved;
using TaskManager.Domain.Issues.Events.DueDateSet;
using TaskManager.Domain.Issues.Events.ExternalLinkAdded;
using TaskManager.Domain.Issues.Events.EmojiAdded;
using TaskManager.Domain.Issues.Events.FolderAdded;
using TaskManager.Domain.Issues.Events.FolderDeleted;
using TaskManager.Domain.Issues.Events.IssueAccepted;
using TaskManager.Domain.Issues.Events.IssueActivatedAfterDelay;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationCancelled;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationDetached;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationReplaced;
using TaskManager.Domain.Issues.Events.IssueAssigneeSet;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.IssueCycleRemoved;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueDelegated;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Domain.Issues.Events.IssueLocked;
using TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using TaskManager.Domain.Issues.Events.IssueMovedToReview;
using TaskManager.Domain.Issues.Events.IssueReassigned;
using TaskManager.Domain.Issues.Events.IssueRejected;
using TaskManager.Domain.Issues.Events.IssueReminderRemoved;
using TaskManager.Domain.Issues.Events.IssueReminderSet;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueRepetitionSkipped;
using TaskManager.Domain.Issues.Events.IssueReviewDeclined;
using TaskManager.Domain.Issues.Events.IssueReviewWithdrawn;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Events.IssueSeen;
using TaskManager.Domain.Issues.Events.IssueUnlocked;
using TaskManager.Domain.Issues.Events.MailReceived;
using TaskManager.Domain.Issues.Events.PendingAssigneeAttached;
using TaskManager.Domain.Issues.Events.PendingAssigneeCleared;
using TaskManager.Domain.Issues.Events.PendingAssigneeDetached;
using TaskManager.Domain.Issues.Events.ProjectAttachedToIssue;
using TaskManager.Domain.Issues.Events.ProjectDetachedFromIssue;
using TaskManager.Domain.Issues.Events.RequesterInvitationReverted;
using TaskManager.Domain.Issues.Events.RequesterInvited;
using TaskManager.Domain.Issues.Events.RequesterRejectionConfirmed;
using TaskManager.Domain.Issues.Events.RequesterRejected;
using TaskManager.Domain.Issues.Events.RequesterSet;
using TaskManager.Domain.Issues.Events.TitleChanged;
using TaskManager.Domain.Issues.Events.TitleCorrectionAvailable;
using TaskManager.Domain.Issues.Events.UserRemovedFromIssueCollaborators;
using TaskManager.Domain.Issues.Events.WatcherAdded;
using TaskManager.Domain.Issues.Events.WatcherRemoved;
using TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;
using TaskManager.Domain.Issues.Events.WorkgroupDetachedFromIssue;
using TaskManager.Domain.Issues.Events.WorkgroupSectionDetached;
using TaskManager.Domain.Issues.Events.WorkgroupSectionSet;
using TaskManager.Domain.Issues.Exceptions;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Collaborators.Providers;
using TaskManager.Domain.IssueHelpRequests.Exceptions;

using TaskManager.EventSourcing;
using TaskManager.Domain.Users;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Comments.Events;
using TaskManager.Domain.Issues.Comments.Events.CommentAttachmentDetached;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Issues {
    /// <summary>
    /// The aggregate root for an issue; the provider interfaces it implements expose read access to
    /// the individual parts of the projection listed below.
    /// </summary>
    public class Issue :
        EventSourcedEntity<Issue>,
        IIssue,
        IProvideIssueDueDate,
        IProvideIssueDelay,
        IProvideIssueState,
        IProvideIssueAssignee,
        IProvideIssueRequester,
        IProvideIssueDeleteInfo,
        IProvideCycleInfo,
        IProvideIssueCreator,
        IProvideIssueLockInfo,
        IProvideIssueReminders,
        IProvideIssueWorkgroup,
        IProvideIssueWorkgroupSectionData,
        IProvideIssueWatchers,
        IProvideIssueProject,
        IProvideIssueMutatingEvents,
        IAggregateRoot {

        /// <summary>
        /// Loads an existing issue by handing its stored events and stream version to the base
        /// class; the When handlers in this class define what each of those events does to the
        /// fields.
        /// </summary>
        public Issue(
            IEnumerable<IEvent> domainEvents,
            int streamVersion)
            : base(domainEvents, streamVersion) {
        }

        public override Id<Issue> Id { get; protected set; }

        public Id<User> CreatorId { get; protected set; }

        public Id<User> RequesterId { get; protected set; }

        public Id<User> AssigneeId { get; protected set; }

        public Id<Workgroup>? WorkgroupId { get; protected set; }

        public Id<WorkgroupSection>? WorkgroupSectionId { get; protected set; }

        public string Title { get; protected set; }

        public bool TitleCorrectionAvailable { get; protected set; }

        public bool HasEmoji { get; protected set; }

        public TextContent? TextDescription { get; protected set; }

        public RecordingContent? RecordingDescription { get; protected set; }

        public TranscriptionContent? TranscriptionDescription { get; protected set; }

        public Delay? Delay { get; protected set; }

        public DateOnly? DueDate { get; protected set; }

        public bool IsDeleted { get; protected set; }

        /// <summary>
        /// Written only by the resolve handler and by the archive snapshot, and never cleared on
        /// reopen, so Repeat always compares an occurrence against the most recent resolution.
        /// </summary>
        DateTime? ResolvedDate { get; set; }

        public Id<Project>? ProjectId { get; protected set; }

        /// <summary>
        /// Collects what MarkAsActive actually changed, so the command can skip emitting an event
        /// when there is nothing to report and can otherwise describe the removed delay and the
        /// state it left.
        /// </summary>
        class MarkAsActiveChangeRecord {
            bool _hasChanges;

            public RemovedDelay? RemovedDelay { get; private set; }

            public IssueState PreviousState { get; private set; }

            public MarkAsActiveChangeRecord(IssueState previousState) {
                PreviousState = previousState;
            }

            public void MemoizeDelayRemoval(Delay? delay) {
                // Maps the removed delay to the kind reported in the event: an infinite delay
                // gives Infinite, a time-based one gives DateBased, and any other value gives
                // null; a change is recorded in every case, even when the mapping is null.
                RemovedDelay = delay switch {
                    InfiniteDelay => TaskManager.Domain.Issues.Events.IssueMarkedAsActive.RemovedDelay.Infinite,
                    TimeBasedDelay => TaskManager.Domain.Issues.Events.IssueMarkedAsActive.RemovedDelay.DateBased,
                    _ => null
                };
                _hasChanges = true;
            }

            public void MemoizeStateChange() {
                _hasChanges = true;
            }

            public bool HasAnyChanges() {
                return _hasChanges;
            }
        }

        // Projekcja
        readonly LinkedList<IssueState> _statesList = new();

        /// <summary>
        /// The current state is the last entry of the history list, which every state-changing
        /// handler appends to; reading it before any state event has been applied throws, because
        /// the list is empty.
        /// </summary>
        public IssueState State {
            get { return _statesList.Last!.Value; }
        }

        // Projekcja
        protected IDictionary<Id<User>, Reminder> _reminders = new Dictionary<Id<User>, Reminder>();

        /// <summary>
        /// Each read wraps the live reminder dictionary in a new read-only view, so the view
        /// reflects later handler changes rather than a copy taken at read time.
        /// </summary>
        public IReadOnlyDictionary<Id<User>, Reminder> Reminders {
            get {
                return new ReadOnlyDictionary<Id<User>, Reminder>(_reminders);
            }
        }

        public bool HasDelay {
            get { return Delay != null; }
        }

        /// <summary>
        /// A reminder counts as pending while it has been neither activated nor deactivated; once
        /// either timestamp is set, it drops out of this check.
        /// </summary>
        public bool HasPendingReminders {
            get {
                return Reminders.Any(x => {
                    var reminder = x.Value;
                    return !reminder.ActivatedAt.HasValue && !reminder.DeactivatedAt.HasValue;
                });
            }
        }

        /// <summary>
        /// True for any stored reminder regardless of its activation state;
        /// AttachAssigneeInvitation uses it to block invitations to other users.
        /// </summary>
        public bool HasAnyReminder {
            get {
                return Reminders.Any();
            }
        }

        // Projekcja
        readonly Dictionary<Id<ChecklistItem>, ChecklistItem> _checklistItems = new();

        /// <summary>
        /// Hides soft-deleted items, while the dictionary keeps them; AddChecklistItem's sort-order
        /// count and Repeat's unchecking loop still include deleted items.
        /// </summary>
        public IEnumerable<ChecklistItem> ChecklistItems {
            get {
                return _checklistItems.Values.Where(x => !x.IsDeleted);
            }
        }

        // Projekcja
        Id<IssueAssigneeInvitation>? _pendingAssigneeInvitationId;

        /// <summary>
        /// Set when an assignee invitation is attached or replaced and cleared by detaching or
        /// accepting it; several commands refuse to run while it has a value.
        /// </summary>
        public Id<IssueAssigneeInvitation>? PendingAssigneeInvitationId {
            get {
                return _pendingAssigneeInvitationId;
            }
        }

        // Projekcja
        protected IssueLockData? IssueLock { get; set; }

        /// <summary>
        /// The lock accessors all read the single IssueLock record, so IsLocked, ProjectLock,
        /// LockedAt and LockedBy always change together when Lock or Unlock applies its event.
        /// </summary>
        public ProjectIssueLock? ProjectLock {
            get { return IssueLock?.ProjectIssueLock; }
        }

        public DateTime? LockedAt {
            get { return IssueLock?.LockedAt; }
        }

        public Id<User>? LockedBy {
            get { return IssueLock?.LockedBy; }
        }

        public bool IsLocked {
            get { return IssueLock is not null; }
        }

        /// <summary>
        /// Merges the issue's own events with those reported by every checklist item and comment,
        /// including deleted checklist items, because those children stay in the dictionary.
        /// </summary>
        public override IEnumerable<IEvent> MutatingEvents {
            get {
                return base.MutatingEvents
                    .Union(_checklistItems.Values.SelectMany(x => x.MutatingEvents))
                    .Union(_commentsCollection.Values.SelectMany(x => x.MutatingEvents));
            }
        }

        /// <summary>
        /// Maps each watcher to the time its WatcherAddedV1 event occurred; the time is not exposed
        /// through Watchers but is written into the archive snapshot.
        /// </summary>
        readonly Dictionary<Id<User>, DateTime> _watchers = new();

        public IReadOnlyCollection<Id<User>> Watchers {
            get {
                return _watchers.Keys;
            }
        }

        /// <summary>
        /// Keyed by link id, so a second add with the same id replaces the earlier link instead of
        /// adding another.
        /// </summary>
        readonly Dictionary<long, IssueExternalLink> _externalLinks = new();

        public IReadOnlyCollection<IssueExternalLink> ExternalLinks {
            get {
                return _externalLinks.Values;
            }
        }

        /// <summary>
        /// Comments are child entities keyed by id, and attachments are looked up by linear scan on
        /// their numeric id.
        /// </summary>
        readonly Dictionary<Id<Comment>, Comment> _commentsCollection = new();
        readonly List<Attachment> _attachmentsCollection = new();
        /// <summary>
        /// Ids in _abortedAttachments can never be added later; _performedOccurrences holds cycle
        /// occurrence ids that Repeat has already handled, which makes repeated deliveries
        /// harmless.
        /// </summary>
        readonly HashSet<long> _abortedAttachments = new();
        readonly HashSet<string> _performedOccurrences = new();
        /// <summary>
        /// Locks that were applied and later released; Unlock consults this set so that a second
        /// release of the same lock returns silently instead of throwing.
        /// </summary>
        readonly HashSet<ProjectIssueLock> _alreadyDisposedLocks = new();

        // Projekcja
        Id<Cycle>? _cycleId;
        /// <summary>
        /// Mirrors CycleId.HasValue; it is kept in step only because every write goes through the
        /// CycleId setter, including the archive restore.
        /// </summary>
        bool _hasCycle;

        public Id<Cycle>? CycleId {
            get => _cycleId;
            protected set {
                _cycleId = value;
                _hasCycle = value.HasValue;
            }
        }

        public bool HasCycle {
            get { return _hasCycle; }
        }

        // Projekcja
        DateTime _createdAt;
        /// <summary>
        /// Both dates are write-only inside this class: the repeat handlers and the description
        /// handlers update them, and Archive carries them into the snapshot.
        /// </summary>
        DateTime? _acknowledgedCycleOccurenceDate;
        DateTime? _descriptionLastEditDate;

        /// <summary>
        /// Creates a new issue in the Open state; creator, requester and title are checked for
        /// null, and all of the initial field values come from the IssueCreatedV3 handler rather
        /// than from this constructor.
        /// </summary>
        public Issue(Collaborator creator,
            Issue.Requester requester,
            Issue.Assignee assignee,
            Id<Issue> id,
            Title title)
        {
            Assert.ArgumentNotNull<ArgumentRequired>(creator, "creator");
            Assert.ArgumentNotNull<ArgumentRequired>(requester, "requester");
            Assert.ArgumentNotNull<ArgumentRequired>(title, "title");

            Apply(new IssueCreatedV3(creator.UserId, requester.UserId, assignee.UserId, id, title.Value,
                IssueState.Open));
        }

        /// <summary>
        /// Same as the other creating constructor, but it also requires the id of the issue this
        /// one was duplicated from and stores it in the creation event.
        /// </summary>
        public Issue(Collaborator creator,
            Issue.Requester requester,
            Issue.Assignee assignee,
            Id<Issue> id,
            Title title,
            Id<Issue> duplicatedFromIssueId)
        {
            Assert.ArgumentNotNull<ArgumentRequired>(creator, "creator");
            Assert.ArgumentNotNull<ArgumentRequired>(requester, "requester");
            Assert.ArgumentNotNull<ArgumentRequired>(title, "title");
            Assert.ArgumentNotNull<ArgumentRequired>(duplicatedFromIssueId, "duplicatedFromIssueId");
            Apply(new IssueCreatedV3(creator.UserId, requester.UserId, assignee.UserId, id, title.Value,
                IssueState.Open, duplicatedFromIssueId));
        }

        /// <summary>
        /// Sets the identity and the role ids, clears the title-correction flag, and seeds the
        /// state history with the event's state, which gives State its first value.
        /// </summary>
        void When(IssueCreatedV3 issueCreated) {
            _createdAt = issueCreated.OccuredAt;

            Title = issueCreated.Title;
            TitleCorrectionAvailable = false;
            RequesterId = issueCreated.RequesterId;
            AssigneeId = issueCreated.AssigneeId;
            Id = issueCreated.Id;
            CreatorId = issueCreated.CreatorId;
            _statesList.AddLast(issueCreated.State);
        }

        /// <summary>
        /// Returns false without an event when the text description is null, empty or whitespace,
        /// so callers can tell whether anything was removed.
        /// </summary>
        public bool RemoveTextDescription(Collaborator editor) {
            Assert.ArgumentNotNull<InvalidPermissions>(editor, "Editor required");
            if (string.IsNullOrWhiteSpace(TextDescription?.Text)) {
                return false;
            }

            Apply(new TextDescriptionRemovedV1(Id, editor.UserId));
            return true;
        }

        /// <summary>
        /// Returns false when the new text equals the current one according to the content's
        /// Equals, so setting the same text twice produces a single event.
        /// </summary>
        public bool SetDescription(Collaborator editor, TextContent content) {
            Assert.ArgumentNotNull<InvalidPermissions>(editor, "Editor required");
            Assert.ArgumentNotNull<InvalidObjectState>(content, "Content required");
            if (TextDescription?.Equals(content) == true) {
                return false;
            }

            Apply(new TextDescriptionChangedV1(Id, editor.UserId, content));
            return true;
        }

        /// <summary>
        /// The recording variant checks only for null, unlike the text and transcription removals,
        /// which also treat blank text as absent.
        /// </summary>
        public bool RemoveRecordingDescription(Collaborator editor) {
            Assert.ArgumentNotNull<InvalidPermissions>(editor, "Editor required");
            if (RecordingDescription is null) {
                return false;
            }

            Apply(new RecordingDescriptionRemovedV1(editor.UserId, Id));
            return true;
        }

        /// <summary>
        /// This event also carries CreatorId, in addition to the issue id, the editor and the new
        /// content.
        /// </summary>
        public bool SetDescription(Collaborator editor, RecordingContent content) {
            Assert.ArgumentNotNull<InvalidPermissions>(editor, "Editor required");
            Assert.ArgumentNotNull<InvalidObjectState>(content, "Content required");
            if (RecordingDescription?.Equals(content) == true) {
                return false;
            }

            Apply(new RecordingDescriptionChangedV1(CreatorId, Id, editor.UserId, content));
            return true;
        }

        /// <summary>
        /// Blank transcription text counts as no transcription, so removal then returns false and
        /// records nothing.
        /// </summary>
        public bool RemoveTranscriptionDescription(Collaborator editor) {
            Assert.ArgumentNotNull<InvalidPermissions>(editor, "Editor required");
            if (string.IsNullOrWhiteSpace(TranscriptionDescription?.Text)) {
                return false;
            }

            Apply(new TranscriptionDescriptionRemovedV1(editor.UserId, Id));
            return true;
        }

        public bool SetDescription(Collaborator editor, TranscriptionContent content) {
            Assert.ArgumentNotNull<InvalidPermissions>(editor, "Editor required");
            Assert.ArgumentNotNull<InvalidObjectState>(content, "Content required");
            if (TranscriptionDescription?.Equals(content) == true) {
                return false;
            }

            Apply(new TranscriptionDescriptionChangedV1(Id, editor.UserId, content));
            return true;
        }

        /// <summary>
        /// Every set or remove handler for the three description kinds stamps
        /// _descriptionLastEditDate with the event time, so the date reflects the latest change of
        /// any kind.
        /// </summary>
        void When(TextDescriptionChangedV1 descriptionChanged) {
            TextDescription = descriptionChanged.Content;
            _descriptionLastEditDate = descriptionChanged.OccuredAt;
        }

        void When(TextDescriptionRemovedV1 descriptionRemoved) {
            TextDescription = null;
            _descriptionLastEditDate = descriptionRemoved.OccuredAt;
        }

        void When(RecordingDescriptionChangedV1 recordingDescriptionChanged) {
            RecordingDescription = recordingDescriptionChanged.Content;
            _descriptionLastEditDate = recordingDescriptionChanged.OccuredAt;
        }

        void When(RecordingDescriptionRemovedV1 recordingDescriptionRemoved) {
            RecordingDescription = null;
            _descriptionLastEditDate = recordingDescriptionRemoved.OccuredAt;
        }

        void When(TranscriptionDescriptionChangedV1 transcriptionDescriptionChanged) {
            TranscriptionDescription = transcriptionDescriptionChanged.Content;
            _descriptionLastEditDate = transcriptionDescriptionChanged.OccuredAt;
        }

        void When(TranscriptionDescriptionRemovedV1 transcriptionDescriptionRemoved) {
            TranscriptionDescription = null;
            _descriptionLastEditDate = transcriptionDescriptionRemoved.OccuredAt;
        }

        /// <summary>
        /// Reopens work without going through review: it needs no pending assignee invitation, a
        /// state other than InReview, and an editor who is not the requester of a delegated issue.
        /// The assignee, or anyone on a non-delegated issue, passes the delegation check.
        /// </summary>
        public void MarkAsActive(ICanEditIssue editor) {
            Assert.False<IssueWithoutPendingAssigneeInvitationRequired>(PendingAssigneeInvitationId.HasValue);

            Assert.True<NotDelegatedIssueRequired>(RequesterId != editor.UserId || AssigneeId == RequesterId,
                Id);
            Assert.False<IssueInReviewForbidden>(State == IssueState.InReview, Id);

            Assert.False<IssueWithoutPendingAssigneeInvitationRequired>(PendingAssigneeInvitationId.HasValue);

            // Trace: an Open issue with a time-based delay records DateBased, applies
            // DelayRemovedV1, and still emits the event with previous state Open; an Open issue
            // without a delay has no changes and returns; a Resolved issue records a state change
            // and moves to Open.
            MarkAsActiveChangeRecord record = new(State);
            if (Delay is not null) {
                record.MemoizeDelayRemoval(Delay);
                RemoveDelay(editor);
            }

            if (record.PreviousState != IssueState.Open) {
                record.MemoizeStateChange();
            }

            if (!record.HasAnyChanges()) {
                return;
            }

            // The delay removal has already been applied as its own event; this one only reports
            // which kind of delay was removed and the state being left, and its handler appends
            // Open to the history.
            Apply(new IssueMarkedAsActiveV4(
                editor.UserId,
                Id,
                IssueState.Open,
                record.RemovedDelay,
                record.PreviousState));
        }

        void When(IssueMarkedAsActiveV4 issueMarkedAsActive) {
            _statesList.AddLast(issueMarkedAsActive.State);
        }

        /// <summary>
        /// A cyclic issue accepts a due date only while Open, and the due date may not fall before
        /// the DelayTo of an existing time-based delay. Both checks run before the null-editor
        /// check, so invalid input throws even when no event would be recorded.
        /// </summary>
        public void SetDueDate(Collaborator editor, DateOnly dueDate) {
            Assert.True<CannotSetDueDateOnCyclicClosedIssue>(!HasCycle || State == IssueState.Open,
                $"Issue {Id} has finished cycle, cannot set due date");
            Assert.False<InvalidOperation>(
                HasDelay && (Delay as TimeBasedDelay)?.DelayTo is var existingDelayDate &&
                dueDate < existingDelayDate,
                "Due date must not be closer than existing delay date");

            if (editor == null) {
                return;
            }

            Apply(new DueDateSetV1(Id, editor.UserId, dueDate));
        }

        /// <summary>
        /// Compares the nullable due date with the given moment; when no due date is set, the
        /// lifted comparison yields false, so the issue is never overdue.
        /// </summary>
        public bool IsOverdue(DateTime dateTime) {
            return DueDate < dateTime;
        }

        void When(DueDateSetV1 dueDateSet) {
            DueDate = DateOnly.ExtractFromDatetime(dueDateSet.DueDate);
        }

        public void RemoveDueDate(Collaborator editor) {
            if (editor == null) {
                return;
            }

            Apply(new DueDateRemovedV1(Id, editor.UserId));
        }

        void When(DueDateRemovedV1 dueDateRemoved) {
            DueDate = null;
        }

        /// <summary>
        /// Only the assignee may set a delay, only on an Open issue and only while no assignee
        /// invitation is pending; the delay argument itself is required.
        /// </summary>
        public void SetDelay(ICanEditIssue editor, ICanManageIssueCycle cycleManager, Delay delay) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);
            Assert.ArgumentNotNull<ArgumentRequired>(delay, "delay");

            Assert.False<IssueWithoutPendingAssigneeInvitationRequired>(PendingAssigneeInvitationId.HasValue);

            Assert.True<OnlyAssigneeCanSetDelay>(editor.UserId == AssigneeId, Id);
            Assert.True<OpenIssueRequired>(State == IssueState.Open, Id);

            // Remove existing cycle occurence and its reminders
            if (HasCycle == true) {
                // RemoveCycle also removes every reminder and records the cycle removal with Open
                // as the target state before the delay is recorded.
                RemoveCycle(cycleManager);
            }

            // A time-based delay beyond the due date is pulled back to the due date; for example,
            // a due date on the 10th and a delay to the 15th produce a delay to midnight of the
            // 10th.
            if (delay is TimeBasedDelay delayTo) {
                if (DueDate.HasValue) {
                    var dueDate = DueDate.Value.ToDateTime();
                    if (delayTo.DelayTo.Date > dueDate) {
                        delay = new TimeBasedDelay(DueDate.Value.ToDateTime());
                    }
                }

                // An identical time-based delay, compared after clamping, records nothing; an
                // infinite delay skips this check and is recorded every time.
                if (this.Delay is TimeBasedDelay existingDelay &&
                    Equals(existingDelay, delay)) {
                    return;
                }
            }

            Apply(new DelaySetV1(Id, editor.UserId, delay));
        }

        void When(DelaySetV1 delaySet) {
            this.Delay = delaySet.Delay;
        }

        /// <summary>
        /// Only a non-delegated issue, where requester equals assignee, can get an invitation, and
        /// only when no other invitation is pending and the issue is Open or cyclic.
        /// </summary>
        public void AttachAssigneeInvitation(ICanInviteAssignee inviter, IIssueAssigneeInvitation assigneeInvitation) {
            Assert.True<NotDelegatedIssueRequired>(
                RequesterId == AssigneeId, Id);
            Assert.ArgumentNotNull<IssueAssigneeInviterRequired>(inviter);

            // A delayed issue, or one with any reminder, may only carry an invitation whose
            // designated acceptor is the inviter.
            Assert.True<DelayedIssueForbidden>(
                !HasDelay || assigneeInvitation.DesignatedAcceptorUserId == inviter.UserId);
            Assert.True<IssueWithRemindersForbidden>(
                !HasAnyReminder || assigneeInvitation.DesignatedAcceptorUserId == inviter.UserId);

            Assert.False<AssigneeAlreadyInvited>(_pendingAssigneeInvitationId.HasValue, Id);

            Assert.True<IssueInOpenStateRequired>(HasCycle || State == IssueState.Open, Id);

            // The event records the current State alongside the requester, the inviter and the
            // invitation id; its handler stores only the invitation id.
            Apply(new IssueAssigneeInvitationAttachedV4(Id, RequesterId, inviter.UserId, assigneeInvitation.Id, State));
        }

        /// <summary>
        /// The workgroup must match the issue's and the issue must not be Resolved. Moving to the
        /// current section records nothing; otherwise any previous section is detached first, so at
        /// most one section is set at a time.
        /// </summary>
        public void MoveIssueToWorkgroupSection(Id<User> editorUserId, Id<Workgroup> workgroupId, Id<WorkgroupSection> workgroupSectionId, DateTime now) {
            Assert.True<SameWorkgroupRequired>(WorkgroupId == workgroupId);
            Assert.True<NotResolvedIssueRequired>(State != IssueState.Resolved);

            if (WorkgroupSectionId != workgroupSectionId)
            {
                if (WorkgroupSectionId != null)
                {
                    Apply(new WorkgroupSectionDetachedV1(editorUserId, workgroupId, WorkgroupSectionId.Value, Id, now));
                }
                Apply(new WorkgroupSectionSetV1(editorUserId, workgroupId, workgroupSectionId, Id, now));
            }
        }

        /// <summary>
        /// Does nothing when no section is set; otherwise it records the detachment of the current
        /// section with the supplied time.
        /// </summary>
        public void RemoveWorkgroupSectionAssignation(Id<User> editorUserId, Id<Workgroup> workgroupId, DateTime now)
        {
            Assert.True<SameWorkgroupRequired>(WorkgroupId == workgroupId);
            if (WorkgroupSectionId == null)
            {
                return;
            }
            Apply(new WorkgroupSectionDetachedV1(editorUserId, workgroupId, WorkgroupSectionId.Value, Id, now));
        }

        /// <summary>
        /// Obsolete handlers like this one accept their event during replay and change no field.
        /// </summary>
        [Obsolete]
        void When(UserRemovedFromIssueCollaboratorsV1 userRemovedFromIssueCollaborators) {
        }

        void When(IssueAssigneeInvitationAttachedV4 assigneeInvitationAttached) {
            _pendingAssigneeInvitationId = assigneeInvitationAttached.InvitationId;
        }

        [Obsolete]
        void When(IssueAssigneeInvitationReplacedV1 issueAssigneeInvitationReplaced) {
            // Replacing an invitation only swaps the stored pending invitation id; the assignee
            // and the state stay as they are.
            _pendingAssigneeInvitationId = issueAssigneeInvitationReplaced.NewInvitationId;
        }

        [Obsolete]
        void When(PendingAssigneeAttachedV1 pendingAssigneeAttached) {
        }

        void When(WorkgroupAttachedToIssueV1 workgroupAttached) {
            WorkgroupId = workgroupAttached.WorkgroupId;
        }

        void When(WorkgroupSectionSetV1 workgroupAttached)
        {
            WorkgroupSectionId = workgroupAttached.SectionId;
        }

        void When(WorkgroupSectionDetachedV1 sectionDetached) {
            WorkgroupSectionId = null;
        }

        /// <summary>
        /// The invitation must be the one currently attached; comparing with a null pending id
        /// fails the assertion, so there must be a pending invitation.
        /// </summary>
        public void DetachAssigneeInvitation(ICanManageIssueDelegation delegationManager, IIssueAssigneeInvitation invitation) {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(delegationManager);
            Assert.ArgumentNotNull<ArgumentRequired>(invitation, "invitation");
            
            Assert.True<AssigneeInvitationIsNotAttachedToIssue>(this.PendingAssigneeInvitationId == invitation.Id);

            Apply(new IssueAssigneeInvitationDetachedV2(Id, RequesterId, invitation.Id));
        }

        void When(IssueAssigneeInvitationDetachedV2 assigneeInvitationDetached) {
            _pendingAssigneeInvitationId = null;
        }

        [Obsolete]
        void When(PendingAssigneeDetachedV2 pendingAssigneeDetached) {
        }

        [Obsolete]
        void When(PendingAssigneeClearedV1 pendingAssigneeDetached) {
        }

        /// <summary>
        /// Moving to the same workgroup is a no-op. Otherwise DetachWorkgroup runs first, because
        /// AttachWorkgroup refuses an issue that still has a workgroup, and the optional section is
        /// passed through to the attach step.
        /// </summary>
        public void ChangeWorkgroup(ICanManageIssueDelegation issueDelegationManager,
            Id<Workgroup> workgroupId, Id<WorkgroupSection>? workgroupSectionId = default) {
            if (WorkgroupId == workgroupId) {
                return;
            }

            DetachWorkgroup(issueDelegationManager);
            AttachWorkgroup(issueDelegationManager, workgroupId, workgroupSectionId);
        }

        /// <summary>
        /// Fails when the issue already has a workgroup. The section, if given, is set as a second
        /// event stamped with ApplicationTime.UtcNow, after the workgroup event has set
        /// WorkgroupId.
        /// </summary>
        public void AttachWorkgroup(ICanManageIssueDelegation issueDelegationManager,
            Id<Workgroup> workgroupId,
            Id<WorkgroupSection>? workgroupSectionId)
        {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(issueDelegationManager);
            Assert.False<InvalidOperation>(WorkgroupId.HasValue, "Cannot attach workgroup to issue already in workgroup");

            Apply(new WorkgroupAttachedToIssueV1(Id,
                issueDelegationManager.UserId,
                workgroupId));
            if (workgroupSectionId != null) {
                Apply(new WorkgroupSectionSetV1(issueDelegationManager.UserId,
                    workgroupId,
                    workgroupSectionId.Value,
                    Id,
                    ApplicationTime.UtcNow));
            }
        }

        void When(WorkgroupDetachedFromIssueV1 workgroupDetachedFromIssue) {
            WorkgroupId = null;
        }

        /// <summary>
        /// Does nothing for an issue without a workgroup; otherwise it detaches the workgroup and
        /// then any section that belonged to it.
        /// </summary>
        public void DetachWorkgroup(ICanManageIssueDelegation issueDelegationManager) {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(issueDelegationManager);

            if (WorkgroupId.HasValue) {
                // The id is captured before Apply because the detach handler sets WorkgroupId to
                // null, and the following section event still needs the old workgroup id.
                Id<Workgroup> workgroupId = WorkgroupId.Value;
                Apply(new WorkgroupDetachedFromIssueV1(Id, RequesterId, workgroupId));
                if (WorkgroupSectionId.HasValue)
                {
                    Apply(new WorkgroupSectionDetachedV1(RequesterId, workgroupId, WorkgroupSectionId.Value, Id, ApplicationTime.UtcNow));
                }
            }
        }

        /// <summary>
        /// The acceptor must be known, the invitation must have a specified id, it must be the
        /// issue's pending invitation, and it must already be accepted. These checks together
        /// ensure AcceptedUserId has a value when it is read below.
        /// </summary>
        public void AcceptAssignee(Id<User> acceptorId, IIssueAssigneeInvitation invitation) {
            Assert.ArgumentNotNull<ArgumentRequired>(invitation, "invitation");
            Assert.True<ArgumentRequired>(acceptorId != Id<User>.Unknown, "acceptorId");
            Assert.True<ArgumentRequired>(TaskManager.Common.Id.IsSpecified((string)invitation.Id), "invitationId");
            Assert.True<InvalidAssigneeInvitation>(_pendingAssigneeInvitationId == invitation.Id, Id);
            Assert.True<AcceptedInvitationRequired>(invitation.IsAccepted, invitation.Id);

            // The new assignee comes from the invitation's accepted user and the requester from
            // its inviter; the handler updates AssigneeId and clears the pending invitation.
            Apply(new IssueAssigneeAcceptedV2(
                Id,
                acceptorId: acceptorId,
                requesterId: invitation.InviterId,
                invitation.AcceptedUserId.Value,
                invitation.Id));
        }

        void When(IssueAssigneeAcceptedV2 issueAssigneeAccepted) {
            AssigneeId = issueAssigneeAccepted.AssigneeId;
            _pendingAssigneeInvitationId = null;
        }

        /// <summary>
        /// The three delegation event versions are handled alike: each sets the assignee and
        /// appends the event's state to the history.
        /// </summary>
        void When(IssueDelegatedV1 issueDelegated) {
            AssigneeId = issueDelegated.AssigneeId;
            _statesList.AddLast(issueDelegated.State);
        }

        void When(IssueDelegatedV2 issueDelegated) {
            AssigneeId = issueDelegated.AssigneeId;
            _statesList.AddLast(issueDelegated.State);
        }

        void When(IssueDelegatedV3 issueDelegated) {
            AssigneeId = issueDelegated.AssigneeId;
            _statesList.AddLast(issueDelegated.State);
        }

        /// <summary>
        /// Does nothing on a non-delegated issue. Otherwise it removes the assignee's reminder and
        /// reverts the delegation while keeping the current state, unlike RevertDelegation, which
        /// may reset the state to Open.
        /// </summary>
        public void DismissAssignee(ICanManageIssueDelegation delegationManger) {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(delegationManger);

            if (AssigneeId == RequesterId) {
                // Nothing to do. Issue is not delegated
                return;
            }

            Id<User> assigneeUserId = AssigneeId;
            Id<User> requesterId = RequesterId;

            // The assignee id is captured before any event is applied and is used both for the
            // reminder removal and in the revert event.
            RemoveReminder(assigneeUserId);

            Apply(new IssueDelegationRevertedV2(Id,
                delegationManger.UserId, requesterId, assigneeUserId, State));
        }

        public bool RevertDelegation(ICanManageIssueDelegation delegationManger) {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(delegationManger);
            return RevertDelegation(delegationManger.UserId);
        }

        public bool RevertDelegation(IWorkgroupMember workgroupMember) {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(workgroupMember);
            Assert.True<SameWorkgroupRequired>(WorkgroupId == workgroupMember.WorkgroupId);

            return RevertDelegation(workgroupMember.UserId);
        }

        /// <summary>
        /// Requires no pending invitation and returns false when the issue is not delegated. When
        /// it reverts, it removes the assignee's reminder first and then records the revert.
        /// </summary>
        bool RevertDelegation(Id<User> delegationMangerId) {
            Assert.False<IssueWithoutPendingAssigneeInvitationRequired>(PendingAssigneeInvitationId.HasValue);

            if (AssigneeId != RequesterId) {
                var editor = delegationMangerId;
                var assigneeId = AssigneeId;
                var requesterId = RequesterId;
                // Trace: a non-cyclic Resolved issue reverts to Open; a cyclic Resolved issue
                // keeps Resolved; a cyclic InReview issue goes back to Open.
                var state = HasCycle && State != IssueState.InReview ? State : IssueState.Open;
                
                RemoveReminder(assigneeId);
                Apply(new IssueDelegationRevertedV2(Id, editor, requesterId, assigneeId, state));
                return true;
            }

            return false;
        }

        void When(IssueDelegationRevertedV2 issueDelegationReverted) {
            AssigneeId = issueDelegationReverted.AssigneeId;
            _statesList.AddLast(issueDelegationReverted.State);
        }

        void When(IssueAssigneeInvitationCancelledV1 issueAssigneeInvitationCancelled) {
            AssigneeId = issueAssigneeInvitationCancelled.NewAssigneeId;
            _statesList.AddLast(issueAssigneeInvitationCancelled.State);
        }

        /// <summary>
        /// The public RemoveDelay overloads differ only in the caller type they accept; a workgroup
        /// member must belong to the issue's workgroup.
        /// </summary>
        public void RemoveDelay(ICanEditIssue editor) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);


            RemoveDelay(editor.UserId);
        }

        public void RemoveDelay(Collaborator editor) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            RemoveDelay(editor.UserId);
        }

        public void RemoveDelay(IWorkgroupMember workgroupMember) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(workgroupMember);
            Assert.True<SameWorkgroupRequired>(WorkgroupId == workgroupMember.WorkgroupId);

            RemoveDelay(workgroupMember.UserId);
        }

        /// <summary>
        /// Records the removal even when no delay is set; the handler simply sets Delay to null, so
        /// callers such as MarkAsActive and Lock check for a delay first.
        /// </summary>
        void RemoveDelay(Id<User> userId) {
            Apply(new DelayRemovedV1(Id, userId));
        }

        void When(DelayRemovedV1 delayRemoved) {
            Delay = null;
        }

        void When(IssueAcceptedV1 issueAccepted) {
            _statesList.AddLast(issueAccepted.State);
        }

        void When(IssueRejectedV1 issueRejected) {
            _statesList.AddLast(issueRejected.State);
        }

        void When(IssueRejectedV2 issueRejected) {
            // The V2 rejection also replaces the assignee, while the V1 handler above only appends
            // the state.
            AssigneeId = issueRejected.NewAssigneeId;
            _statesList.AddLast(issueRejected.State);
        }

        /// <summary>
        /// Only the assignee can send an issue to review, and only from Open. An issue already
        /// InReview returns false with no event, so repeated calls are harmless.
        /// </summary>
        public bool MoveToReview(ICanMoveIssueToReview issueResolver, DateTime movedToReviewAt) {
            Assert.ArgumentNotNull<InvalidPermissions>(issueResolver, "Issue resolver required");
            Assert.True<IssueInOpenStateRequired>(State.In(IssueState.Open, IssueState.InReview), Id);
            Assert.True<InvalidPermissions>(AssigneeId == issueResolver.UserId, "Only assignee can send issue to review");

            if (State == IssueState.InReview) {
                return false;
            }

            // DeactivateReminder acts only on a reminder that has been activated and not yet
            // deactivated, so a pending reminder of the resolver stays pending.
            if (Reminders.ContainsKey(issueResolver.UserId)) {
                DeactivateReminder(issueResolver);
            }

            // A non-cyclic issue loses its delay when moved to review; a cyclic one keeps it.
            if (!HasCycle && HasDelay) {
                Apply(new DelayRemovedV1(Id, issueResolver.UserId));
            }

            Apply(new IssueMovedToReviewV2(Id, issueResolver.UserId, RequesterId));
            return true;
        }

        /// <summary>
        /// Requires no pending invitation, a resolver and an unlocked issue. Resolving an already
        /// Resolved issue returns false and records nothing.
        /// </summary>
        public bool Resolve(ICanResolveIssue issueResolver, DateTime resolvedAt) {
            Assert.False<IssueWithoutPendingAssigneeInvitationRequired>(PendingAssigneeInvitationId.HasValue);
            Assert.ArgumentNotNull<InvalidPermissions>(issueResolver, "Issue resolver required");
            Assert.False<UnlockedIssueRequired>(IsLocked, Id);

            if (State == IssueState.Resolved) {
                return false;
            }

            // The keys are copied first because each deactivation replaces the entry in _reminders
            // while this loop runs; only activated, not yet deactivated reminders are affected.
            foreach (var reminder in Reminders.Keys.ToList()) {
                DeactivateReminder(reminder);
            }

            Apply(new IssueResolvedV4(Id, issueResolver.UserId, IssueState.Resolved, HasCycle, resolvedAt));
            // For a non-cyclic issue the delay removal is recorded after the resolution event,
            // whether or not a delay is set.
            if (!HasCycle) {
                Apply(new DelayRemovedV1(Id, issueResolver.UserId));
            }

            return true;
        }

        void When(IssueMovedToReviewV2 issueMovedToReview) {
            _statesList.AddLast(IssueState.InReview);
        }

        /// <summary>
        /// Appends the resolved state, stores the resolution time used by Repeat, and clears the
        /// due date when the event says to.
        /// </summary>
        void When(IssueResolvedV4 issueResolved) {
           WhenIssueResolved(issueResolved.State, issueResolved.ResolvedAt);

            if (issueResolved.RemoveDueDate) {
                DueDate = null;
            }
        }

        void WhenIssueResolved(IssueState state, DateTime resolvedDate) {
            _statesList.AddLast(state);
            ResolvedDate = resolvedDate;
        }

        /// <summary>
        /// Only InReview or Resolved issues can be reopened; any other state returns false. The
        /// target state comes from the history list rather than being fixed.
        /// </summary>
        public bool Reopen(ICanEditIssue editor) {
            Assert.ArgumentNotNull<ArgumentRequired>(editor, "editor");

            if (State != IssueState.InReview && State != IssueState.Resolved) {
                return false;
            }

            IssueState? lastState = null;
            // From InReview the history is walked backwards until an Open entry is found; the
            // current InReview entry is the first one examined and is skipped because it is not
            // Open.
            if (State == IssueState.InReview) {
                // Find latest Open state
                IssueState[] states = new[]
                    { IssueState.Open };
                LinkedListNode<IssueState>? node = _statesList.Last;
                while (node != null) {
                    if (states.Contains(node.Value)) {
                        lastState = node.Value;
                        break;
                    }

                    node = node.Previous;
                }
            }
            // Backward compability
            if (_statesList.Last.Previous.Value == IssueState.InReview) {
                lastState = IssueState.Open;
            }

            // Trace: history Open, InReview, Resolved has InReview just before the tail, so the
            // target is Open; history Open, Resolved targets the previous state, Open; a cyclic
            // issue without a match targets Open.
            lastState ??= HasCycle ? IssueState.Open : _statesList.Last.Previous.Value;

            Apply(new IssueReopenedV1(Id, editor.UserId, (IssueState)lastState));
            return true;
        }

        void When(IssueReopenedV1 issueReopened) {
            _statesList.AddLast(issueReopened.TargetState);
        }

        /// <summary>
        /// Only the requester can decline a review, and only while the issue is InReview; the issue
        /// returns to Open.
        /// </summary>
        public void DeclineReview(ICanDeclineReview editor) {
            Assert.True<IssueInReviewStateRequired>(State == IssueState.InReview, Id);
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            Assert.True<RequesterRoleRequired>(RequesterId == editor.UserId, editor.UserId, Id);

            Apply(new IssueReviewDeclinedV1(Id, editor.UserId, AssigneeId, IssueState.Open));
        }

        void When(IssueReviewDeclinedV1 reviewDeclined) {
            _statesList.AddLast(reviewDeclined.TargetState);
        }

        /// <summary>
        /// Any non-null editor can withdraw while the issue is InReview; the event names the
        /// requester and the assignee and returns the issue to Open.
        /// </summary>
        public void WithdrawReview(ICanWithdrawReview editor) {
            Assert.True<IssueInReviewStateRequired>(State == IssueState.InReview, Id);
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            Apply(new IssueReviewWithdrawnV1(Id, RequesterId, AssigneeId, IssueState.Open));
        }

        void When(IssueReviewWithdrawnV1 reviewWithdrawn) {
            _statesList.AddLast(reviewWithdrawn.TargetState);
        }

        /// <summary>
        /// Reports whether Repeat recorded an event: IsUpdated is true when an event was applied,
        /// and IsIgnored additionally marks that the event was a skipped repetition.
        /// </summary>
        public class RepeatResult {
            public bool IsUpdated { get; private set; }
            public bool IsIgnored { get; private set; }
            public RepeatResult(bool isUpdated) {
                IsUpdated = isUpdated;
            }

            /// <summary>
            /// Sets the flag on this instance and returns it, so it can be chained onto
            /// construction.
            /// </summary>
            public RepeatResult Ignored() {
                IsIgnored = true;
                return this;
            }
        }

        /// <summary>
        /// Applies one cycle occurrence to the issue: either it reopens the issue with a new due
        /// date, or, when the issue was already resolved after the occurrence date, it records the
        /// occurrence as skipped.
        /// </summary>
        public RepeatResult Repeat(ICanManageIssueCycle cycleManager, CycleOccurence occurence, CycleOccurence nextOccurence, IHandleUserLocalTime userTimeService) {
            Assert.ArgumentNotNull<IssueCycleManagerRequired>(cycleManager);
            Assert.ArgumentNotNull<ArgumentRequired>(occurence, "occurence");
            Assert.True<CycleNotAttachedToIssue>(
                occurence.CycleId == CycleId);
            // An occurrence dated after the user's local today is not due yet and returns a
            // not-updated result with no event.
            if (occurence.Date > userTimeService.LocalNow.Date) {
                return new RepeatResult(false);
            }

            if (IsDeleted) {
                return new RepeatResult(false);
            }

            // Occurrence ids are recorded by both the repeat and the ignore handlers, so a second
            // delivery of the same occurrence returns here.
            if (_performedOccurrences.Contains(occurence.Id)) {
                // Duplicated event - ignored.
                return new RepeatResult(false);
            }

            // If issue was resolved after occurence date -
            // it means that action for the issue was performed, so we should ignore repetition
            if (!IssueIsResolvedAfterCycleOccurrence(occurence.Date)) {
                // Every checklist item is unchecked for the new occurrence, including soft-deleted
                // ones, before the repeat event is recorded.
                var newDueDate = DateOnly.ExtractFromDatetime(occurence.DueDate);
                foreach (var item in _checklistItems.Values) {
                    item.Uncheck(occurence);
                }

                // Returns the issue to Open and records the occurrence, the next occurrence and
                // the new due date; the handler stores the occurrence id and date.
                Apply(new IssueRepeatedV3(
                    IssueId: Id,
                    CycleOccurence: occurence,
                    NextCycleOccurence: nextOccurence,
                    IssueState.Open,
                    DueDate: newDueDate));

                return new RepeatResult(true);
            }
            else {
                // Trace: occurrence on the 10th, resolved on the 12th, so the issue is treated as
                // already handled and only the occurrence is recorded; resolved on the 8th or
                // never resolved leads to the repeat branch above.
                Apply(new IssueRepetitionIgnoredV2(Id, occurence));

                return new RepeatResult(true).Ignored();
            }
        }

        /// <summary>
        /// Strictly later only: a resolution at exactly the occurrence time counts as not after,
        /// and the issue is repeated.
        /// </summary>
        bool IssueIsResolvedAfterCycleOccurrence(DateTime occurenceDate) {
            if (ResolvedDate is null) {
                return false;
            }
            return ResolvedDate.Value > occurenceDate;
        }

        /// <summary>
        /// Appends the target state, marks the occurrence as performed, and replaces the due date
        /// with the occurrence's due date.
        /// </summary>
        void When(IssueRepeatedV3 issueRepeated) {
            _statesList.AddLast(issueRepeated.TargetState);
            _performedOccurrences.Add(issueRepeated.CycleOccurenceId);
            DueDate = DateOnly.ExtractFromDatetime(issueRepeated.DueDate);
            _acknowledgedCycleOccurenceDate = issueRepeated.CycleOccurenceDate;
        }

        void When(IssueRepetitionIgnoredV2 issueRepeated) {
            _performedOccurrences.Add(issueRepeated.CycleOccurrenceId);
            _acknowledgedCycleOccurenceDate = issueRepeated.CycleOccurrenceDate;
        }

        /// <summary>
        /// Project issues cannot be cyclic. An existing delay is removed first, and the current
        /// occurrence's reminders are copied onto the issue through the private SetReminder, which
        /// skips the guards of the public one.
        /// </summary>
        public void SetCycle(ICanManageIssueCycle cycleManager, Cycle cycle, DateTime now) {
            Assert.ArgumentNotNull<IssueCycleManagerRequired>(cycleManager);
            Assert.ArgumentNotNull<ArgumentRequired>(cycle, "cycle");

            Assert.False<ProjectIssueCannotBeCyclic>(ProjectId.HasValue, ProjectId ?? Id<TaskManager.Domain.Projects.Project>.Unknown);

            if (Delay != null) {
                RemoveDelay(cycleManager);
            }

            // For an issue that already has a cycle, the existing due date is carried into the
            // event; for a new cycle it starts as null.
            var dueDate = DueDate?.ToDateTime();
            if (!HasCycle) {
                // New cyclic issu  - do not check DueDate, cause occurence will set it
                dueDate = null;
            }

            var currentOccurence = cycle.CurrentOccurrence;
            foreach (var reminder in currentOccurence.Reminders) {
                SetReminder(reminder.Key, reminder.Value);
            }

            // Trace: new cycle, current occurrence on the 5th, today the 3rd: the state becomes
            // Resolved and the current occurrence is the pending one. Today the 5th or later: the
            // state is kept, the next occurrence is used, and a new cycle takes the current
            // occurrence's due date.
            var state = HasCycle ? State : IssueState.Resolved;
            var newOccurence = currentOccurence;
            if (now.Date >= currentOccurence.Date) {
                // Skip first occurence - take next one
                // Occurence is in past
                state = State;
                newOccurence = cycle.NextOccurence;
                if (!HasCycle) {
                    // Hack until issue-created refactored
                    dueDate = currentOccurence.DueDate;
                }
            }

            Apply(new IssueCycleSetV2(cycleManager.UserId, Id, cycle.Id, newOccurence, state, dueDate));
        }

        /// <summary>
        /// Replaces the due date with the event's due date, which may clear it, and appends a state
        /// only when the event carries one.
        /// </summary>
        void When(IssueCycleSetV2 issueCycleSet) {
            CycleId = issueCycleSet.CycleId;
            DueDate = DateOnly.ExtractFromDatetime(issueCycleSet.DueDate);
            if (issueCycleSet.NewState.HasValue) {
                _statesList.AddLast(issueCycleSet.NewState.Value);
            }
        }

        /// <summary>
        /// The single-argument overload always targets Open.
        /// </summary>
        public void RemoveCycle(ICanManageIssueCycle cycleManager) {
            RemoveCycle(cycleManager, IssueState.Open);
        }

        /// <summary>
        /// Does nothing for an issue without a cycle. Otherwise every reminder is removed before
        /// the removal event records the current and the target state.
        /// </summary>
        public void RemoveCycle(ICanManageIssueCycle cycleManager, IssueState desiredState) {
            Assert.ArgumentNotNull<IssueCycleManagerRequired>(cycleManager);

            if (!HasCycle) {
                return;
            }
            foreach (var reminderUserId in _reminders.Keys.ToList()) {
                RemoveReminder(reminderUserId);
            }

            Apply(new IssueCycleRemovedV3(cycleManager.UserId, Id, this.CycleId.Value, State, desiredState));
        }

        /// <summary>
        /// The handler acts only when the event names the current cycle; a removal for another
        /// cycle id leaves both the cycle and the state unchanged.
        /// </summary>
        void When(IssueCycleRemovedV3 cycleRemoved) {
            if (CycleId == cycleRemoved.CycleId) {
                CycleId = null;
                _statesList.AddLast(cycleRemoved.NewState);
            }
        }

        /// <summary>
        /// Rejects a comment id that already exists. The creation event is built by
        /// Comment.CreateFor with ApplicationTime.UtcNow, and its handler adds the child comment.
        /// </summary>
        public IComment AddComment(ICanCommentIssue commentAuthor, Id<Comment> commentId, IReadOnlyCollection<CommentContent> contents, IReadOnlyCollection<CommentMention> mentions, IReadOnlyCollection<long> attachmentIds) {
            Assert.ArgumentNotNull<ArgumentRequired>(commentAuthor, "commentAuthor");
            Assert.False<CommentAlreadyExists>(this._commentsCollection.ContainsKey(commentId), commentId);

            var e = Comment.CreateFor(this, commentAuthor.UserId, commentId, contents, mentions, attachmentIds, ApplicationTime.UtcNow);

            Apply(e);

            // The result is taken from the event's fields, not from the stored comment.
            return new AddCommentResult(e.AuthorUserId, e.DateCreated, e.Contents, e.AttachmentsIds, e.CommentId);
        }

        /// <summary>
        /// A plain value implementing IComment that carries the new comment's data back to the
        /// caller.
        /// </summary>
        private record AddCommentResult(Id<User> AuthorUserId, DateTime DateCreated, IReadOnlyCollection<CommentContent> Contents, IReadOnlyCollection<long> AttachmentsIds, Id<Comment> Id) : IComment;

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public Comment? GetComment(Id<Comment> commentId) {
            _commentsCollection.TryGetValue(commentId, out var comment);
            return comment;
        }

        /// <summary>
        /// Lazy query: it is evaluated again each time it is enumerated, against the current
        /// comments.
        /// </summary>
        public IEnumerable<Comment> GetCommentsByAttachmentId(long attachmentId) {
            return _commentsCollection.Values.Where(x => x.HasAttachment(attachmentId));
        }

        /// <summary>
        /// Each comment is rebuilt from its creation event with stream version 0 and stored by its
        /// id.
        /// </summary>
        void When(CommentCreatedV6 commentCreated) {
            var comment = new Comment(new[] { commentCreated }, 0);
            this._commentsCollection.Add(comment.Id, comment);
        }

        void When(CommentTextChangedV1 commentCreated) {
            // Later comment events are forwarded to the child through dynamic dispatch; the
            // dictionary indexer throws when the comment id is unknown.
            this._commentsCollection[commentCreated.CommentId].AsDynamic().When(commentCreated);
        }

        void When(CommentTranscriptionChangedV1 transcriptionChanged) {
            this._commentsCollection[transcriptionChanged.CommentId].AsDynamic().When(transcriptionChanged);
        }

        void When(CommentMentionsChangedV1 commentMentionsChanged) {
            this._commentsCollection[commentMentionsChanged.CommentId].AsDynamic().When(commentMentionsChanged);
        }

        void When(CommentReactionAddedV1 commentReactionAdded) {
            this._commentsCollection[commentReactionAdded.CommentId].AsDynamic().When(commentReactionAdded);
        }

        void When(CommentReactionRemovedV1 commentReactionRemoved) {
            this._commentsCollection[commentReactionRemoved.CommentId].AsDynamic().When(commentReactionRemoved);
        }

        /// <summary>
        /// Silently does nothing when the comment does not exist or when the caller is neither its
        /// author nor the issue's requester.
        /// </summary>
        public void RemoveComment(ICanCommentIssue collaborator, Id<Comment> commentId) {
            Assert.ArgumentNotNull<ArgumentRequired>(collaborator, "collaborator");

            if (_commentsCollection.TryGetValue(commentId, out var comment)) {
                // Only IssueCreator and CommentCreator can remove a comment
                if (comment.AuthorUserId == collaborator.UserId || collaborator.UserId == RequesterId) {
                    // Each attachment of the comment is detached from every comment that holds it
                    // and removed from the issue before the comment itself is removed.
                    if (comment.AttachmentsIds?.Any() == true) {
                        foreach (var attachmentToRemove in comment.AttachmentsIds) {
                            RemoveAttachmentCore(collaborator.UserId, attachmentToRemove);
                        }
                    }
                    Apply(new CommentRemovedV1(collaborator.UserId, commentId, Id));
                }
            }
        }

        void When(CommentRemovedV1 commentRemovedV1) {
            this._commentsCollection.Remove(commentRemovedV1.CommentId);
        }

        void DetachAttachmentFromComment(Id<User> userId, Id<Comment> commentId, long attachmentId) {
            Apply(new CommentAttachmentDetachedV1(userId, commentId, Id, attachmentId));
        }

        /// <summary>
        /// Unlike the other comment handlers, this one tolerates an unknown comment id.
        /// </summary>
        void When(CommentAttachmentDetachedV1 commentAttachmentDetached) {
            if (_commentsCollection.TryGetValue(commentAttachmentDetached.CommentId, out var comment)) {
                comment.AsDynamic().When(commentAttachmentDetached);
            }
        }

        /// <summary>
        /// The title must be non-empty and at most 250 characters; a null editor ends the call
        /// after validation without an event.
        /// </summary>
        public void SetTitle(Collaborator editor, string title) {
            Assert.NotEmpty<ArgumentRequired>(title, "title");
            Assert.True<IssueTitleTooLong>(title.Length <= 250, 250);

            if (editor == null) {
                return;
            }

            Apply(new TitleChangedV1(Id, editor.UserId, title));
        }

        /// <summary>
        /// Prefixes the emoji and a space and cuts the result to 250 UTF-16 characters. For
        /// example, a 249-character title with a two-unit emoji gives 252 characters, and the last
        /// two are dropped.
        /// </summary>
        public void AddEmoji(string emoji) {
            Assert.NotEmpty<ArgumentRequired>(emoji, "emoji");
            string newTitle = emoji + " " + Title;

            if (newTitle.Length > 250) {
                newTitle = newTitle.Substring(0, 250);
            }

            Apply(new EmojiAddedV1(Id, emoji, newTitle));
        }

        /// <summary>
        /// A manual title change clears the correction flag but leaves HasEmoji as it was.
        /// </summary>
        void When(TitleChangedV1 titleChanged) {
            Title = titleChanged.Title;
            TitleCorrectionAvailable = false;
        }

        void When(EmojiAddedV1 emojiAdded) {
            Title = emojiAdded.NewTitle;
            HasEmoji = true;
        }

        /// <summary>
        /// Does nothing for a null editor or a cyclic issue. On a delegated issue only the assignee
        /// may set a reminder.
        /// </summary>
        public void SetReminder(ICanEditIssue? editor, DateTime remindAt) {
            if (editor == null) {
                return;
            }

            // Trace: requester A and assignee B, so editor A returns here while editor B sets the
            // reminder; on a non-delegated issue any editor proceeds.
            var hasDifferentCreatorAndAssignee = this.RequesterId != this.AssigneeId && this.AssigneeId != editor.UserId;
            var isCyclicIssue = CycleId.HasValue == true;
            if (isCyclicIssue == true || hasDifferentCreatorAndAssignee == true) {
                return;
            }

            SetReminder(editor.UserId, remindAt);
        }

        /// <summary>
        /// Truncates the time to the minute, then decides whether the existing reminder's
        /// activation history carries over.
        /// </summary>
        void SetReminder(Id<User> userId, DateTime remindAt) {
            remindAt = DateTimeWithMinutePrecision(remindAt);
            DateTime? activatedAt = null;
            DateTime? deactivatedAt = null;
            if (_reminders.TryGetValue(userId, out var existing)) {
                // Example: an existing 10:00 reminder already activated; moving it to 9:30 keeps
                // the activation, while moving it to 11:00 clears both timestamps, so the reminder
                // is pending again.
                if (remindAt <= existing.ReminderDate) {
                    activatedAt = existing.ActivatedAt;
                    deactivatedAt = existing.DeactivatedAt;
                }
            }

            Apply(new IssueReminderSetV2(userId, Id, remindAt, activatedAt, deactivatedAt));
        }

        /// <summary>
        /// Older V1 events carry no activation data, so the reminder is restored as pending.
        /// </summary>
        void When(IssueReminderSetV1 reminderSet) {
            _reminders[reminderSet.UserId] = new Reminder(
                reminderSet.UserId,
                reminderSet.RemindAt,
                default(DateTime?),
                default(DateTime?),
                reminderSet.OccuredAt);
        }

        void When(IssueReminderSetV2 reminderSet) {
            _reminders[reminderSet.UserId] = new Reminder(
                reminderSet.UserId,
                reminderSet.RemindAt,
                reminderSet.ActivatedAt,
                reminderSet.DeactivatedAt,
                reminderSet.OccuredAt);
        }

        /// <summary>
        /// Returns false when the owner has no reminder, when its date differs from the one given,
        /// or when it was already activated, so a stale or repeated trigger records nothing.
        /// </summary>
        public bool ActivateReminder(ICanEditIssue editor, Reminder reminder)
        {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            if (!_reminders.TryGetValue(reminder.OwnerUserId, out var existing))
            {
                return false;
            }
            if (existing.ReminderDate != reminder.ReminderDate)
            {
                return false;
            }
            if (existing.ActivatedAt != null)
            {
                return false;
            }
            Apply(new IssueReminderActivatedV1(existing.OwnerUserId, Id, ApplicationTime.UtcNow));
            return true;
        }

        /// <summary>
        /// Ignores a reminder that no longer exists; otherwise it rebuilds the entry with the
        /// activation time and keeps the other fields.
        /// </summary>
        void When(IssueReminderActivatedV1 reminderActivated) {
            if (_reminders.TryGetValue(reminderActivated.UserId, out var existing)) {
                _reminders[reminderActivated.UserId] = new Reminder(
                    reminderActivated.UserId,
                    existing.ReminderDate,
                    reminderActivated.ActivatedAt,
                    existing.DeactivatedAt,
                    existing.CreatedAt);
            }
        }

        public bool DeactivateReminder(ICanEditIssue editor)
        {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            return DeactivateReminder(editor.UserId);
        }

        /// <summary>
        /// Only an activated, not yet deactivated reminder can be deactivated; pending reminders
        /// and missing ones return false.
        /// </summary>
        bool DeactivateReminder(Id<User> userId)
        {
            if (!_reminders.TryGetValue(userId, out var existing))
            {
                return false;
            }

            if (existing.ActivatedAt == null || existing.DeactivatedAt != null)
            {
                return false;
            }
            Apply(new IssueReminderDeactivatedV1(existing.OwnerUserId, Id, ApplicationTime.UtcNow));
            return true;
        }

        void When(IssueReminderDeactivatedV1 reminderDeactivated) {
            if (_reminders.TryGetValue(reminderDeactivated.UserId, out var existing)) {
                _reminders[reminderDeactivated.UserId] = new Reminder(
                    reminderDeactivated.UserId,
                    existing.ReminderDate,
                    existing.ActivatedAt,
                    reminderDeactivated.DeactivatedAt,
                    existing.CreatedAt);
            }
        }

        public void RemoveAllReminders(ICanManageIssueDelegation delegationManager) {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(delegationManager);

            RemoveAllReminders();
        }

        /// <summary>
        /// The workgroup member must belong to the issue's workgroup.
        /// </summary>
        public void RemoveAllReminders(IWorkgroupMember workgroupMember)
        {
            Assert.ArgumentNotNull<IssueDelegationManagerRequired>(workgroupMember);
            Assert.True<SameWorkgroupRequired>(WorkgroupId == workgroupMember.WorkgroupId);

            RemoveAllReminders();
        }

        void RemoveAllReminders() {
            // The keys are copied because each removal deletes from the dictionary during the
            // loop.
            foreach (var reminderUserId in _reminders.Keys.ToList()) {
                RemoveReminder(reminderUserId);
            }
        }

        public void RemoveReminder(ICanEditIssue editor) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            RemoveReminder(editor.UserId);
        }

        /// <summary>
        /// Records the removal even for a user without a reminder; the handler ignores missing
        /// keys.
        /// </summary>
        void RemoveReminder(Id<User> userId) {
            Apply(new IssueReminderRemovedV1(userId, Id));
        }

        void When(IssueReminderRemovedV1 reminderRemoved) {
            if (_reminders.ContainsKey(reminderRemoved.UserId)) {
                _reminders.Remove(reminderRemoved.UserId);
            }
        }

        /// <summary>
        /// Returns false for a blocked id or one already present, so each id is added at most once.
        /// </summary>
        public bool AddAttachment(ICanAddAttachment editor, Attachment attachment) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            if (_abortedAttachments.Contains(attachment.Id)) {
                return false;
            }

            if (_attachmentsCollection.Any(x => x.Id == attachment.Id)) {
                return false;
            }

            Apply(new AttachmentAddedV2(editor.UserId, Id, CreatorId, attachment.Id, attachment.Name, attachment.Extension,
                attachment.Size, attachment.ThumbnailAvailable, attachment.Uploaded));

            return true;
        }

        void When(AttachmentAddedV2 attachmentAdded) {
            _attachmentsCollection.Add(new Attachment(attachmentAdded.AttachmentId, attachmentAdded.Name,
                attachmentAdded.ThumbnailAvailable) { AuthorUserId = attachmentAdded.AuthorUserId, Extension = attachmentAdded.Extension, Size = attachmentAdded.Size, Uploaded = attachmentAdded.Uploaded });
        }

        /// <summary>
        /// Unknown or already uploaded attachments produce no event.
        /// </summary>
        public void MarkAttachmentUploaded(long attachmentId) {
            var attachment = GetAttachment(attachmentId);
            if (attachment == null || attachment.Uploaded == true) {
                return;
            }

            Apply(new AttachmentMarkedUploadedV1(Id, attachmentId));
        }

        /// <summary>
        /// Changes the stored attachment object in place rather than replacing it.
        /// </summary>
        void When(AttachmentMarkedUploadedV1 attachmentMarkedUploaded) {
            var attachment = GetAttachment(attachmentMarkedUploaded.AttachmentId);
            if (attachment != null) {
                attachment.Uploaded = true;
            }
        }

        public Attachment? GetAttachment(long attachmentId) {
            return _attachmentsCollection.FirstOrDefault(x => x.Id == attachmentId);
        }

        public void RemoveAttachment(ICanEditIssue editor, Attachment attachment) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);
            Assert.ArgumentNotNull<ArgumentRequired>(attachment, "attachment");

            RemoveAttachmentCore(editor.UserId, attachment.Id);
        }

        /// <summary>
        /// Removes the attachment from the issue itself, not only from its comments. The editor
        /// must be the requester or the author of every comment that holds it, and when no comment
        /// holds it the All check passes for anyone.
        /// </summary>
        public void RemoveAttachmentFromComments(Id<User> editorUserId, Attachment attachment) {
            Assert.ArgumentNotNull<ArgumentRequired>(attachment, "Id");
            var comments = GetCommentsByAttachmentId(attachment.Id);
            Assert.True<IssueParamChangeNotAllowed>(RequesterId == editorUserId || comments.All(x => x.AuthorUserId == editorUserId));

            RemoveAttachmentCore(editorUserId, attachment.Id);
        }

        /// <summary>
        /// An id not attached to the issue records nothing; otherwise each holding comment gets a
        /// detach event before the attachment removal.
        /// </summary>
        private void RemoveAttachmentCore(Id<User> editorId, long attachmentId) {
            if (_attachmentsCollection.Any(x => x.Id == attachmentId)) {
                foreach (var comment in GetCommentsByAttachmentId(attachmentId)) {
                    DetachAttachmentFromComment(editorId, comment.Id, attachmentId);
                }

                Apply(new AttachmentRemovedV1(editorId, Id, attachmentId));
            }
        }

        /// <summary>
        /// Blocking only adds the id to the aborted set, which makes later AddAttachment calls with
        /// it return false; an attachment already present stays.
        /// </summary>
        public void BlockAttachmentId(ICanEditIssue editor, long attachmentId) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            if (_abortedAttachments.Contains(attachmentId)) {
                return; // Already blocked
            }

            Apply(new AttachmentUploadAbortedV1(editor.UserId, Id, attachmentId));
        }

        void When(AttachmentRemovedV1 attachmentRemoved) {
            var found = _attachmentsCollection.FirstOrDefault(x => x.Id == attachmentRemoved.AttachmentId);
            if (found != null) {
                _attachmentsCollection.Remove(found);
            }
        }

        void When(AttachmentUploadAbortedV1 attachmentAborted) {
            _abortedAttachments.Add(attachmentAborted.AttachmentId);
        }

        /// <summary>
        /// Seen events change nothing in the issue.
        /// </summary>
        void When(IssueSeenV1 issueSeen) {
            // NoOp
        }

        void When(IssueSeenV2 issueSeen) {
            // NoOp
        }

        [Obsolete]
        void When(ActivitiesSeenV1 activitiesSeen) {
            // NoOp (belonged to user - projection of last seen issue revision)
        }

        /// <summary>
        /// Project issues cannot be deleted. A null editor, an editor other than the requester, or
        /// an issue already deleted returns false with no event.
        /// </summary>
        public bool Delete(ICanEditIssue editor) {
            Assert.False<CannotDeleteProjectIssue>(ProjectId.HasValue);
            if (editor == null) {
                return false;
            }

            // Only creator can delete issue
            if (editor.UserId != RequesterId) {
                return false;
            }

            if (IsDeleted == true) {
                return false;
            }

            // All reminders are removed before the deletion is recorded, and Repeat later ignores
            // the deleted issue.
            foreach (var reminder in Reminders.Keys.ToList()) {
                RemoveReminder(reminder);
            }

            Apply(new IssueDeletedV1(editor.UserId, Id));
            return true;
        }

        void When(IssueDeletedV1 issueDeleted) {
            IsDeleted = true;
        }

        /// <summary>
        /// A null editor ends the call with no event; a null isChecked is treated as false.
        /// </summary>
        public void AddChecklistItem(Collaborator? editor, Id<ChecklistItem> id, string title, int? sortOrder = null, bool? isChecked = false) {
            if (editor == null) {
                return;
            }

            // Without an explicit order the first item gets 0 and later ones get the item count
            // plus one, counting deleted items; for example, one existing item gives 2 and three
            // existing items give 4.
            var newSortOrder = 0;
            if (sortOrder.HasValue) {
                newSortOrder = sortOrder.Value;
            }
            else if (_checklistItems.Values.Any()) {
                newSortOrder = _checklistItems.Values.Count + 1;
            }

            var newIsChecked = isChecked.GetValueOrDefault();
            var item = ChecklistItem.CreateFor(this, editor.UserId, id,
                title, newSortOrder, newIsChecked);
            Apply(item);
        }

        /// <summary>
        /// Each item is built from its creation event with stream version 0; its later events are
        /// forwarded dynamically and throw for an unknown id.
        /// </summary>
        void When(ChecklistItemCreatedV1 checklistItemCreatedV1) {
            var i = new ChecklistItem(new[] { checklistItemCreatedV1 }, 0);
            this._checklistItems.Add(i.Id, i);
        }

        void When(ChecklistItemCheckedV1 checklistItemChecked) {
            this._checklistItems[checklistItemChecked.Id].AsDynamic().When(checklistItemChecked);
        }

        void When(ChecklistItemUncheckedV1 checklistItemUnchecked) {
            this._checklistItems[checklistItemUnchecked.Id].AsDynamic().When(checklistItemUnchecked);
        }

        void When(ChecklistItemSortOrderSetV1 sortOrderSet) {
            this._checklistItems[sortOrderSet.Id].AsDynamic().When(sortOrderSet);
        }

        void When(ChecklistItemTitleChangedV1 titleChanged) {
            this._checklistItems[titleChanged.Id].AsDynamic().When(titleChanged);
        }

        void When(ChecklistItemDeletedV1 itemDeleted) {
            this._checklistItems[itemDeleted.Id].AsDynamic().When(itemDeleted);
        }

        /// <summary>
        /// Requires a time-based delay; the reached deadline must match DelayTo exactly, otherwise
        /// it returns false, so an activation scheduled for a delay that was later changed records
        /// nothing.
        /// </summary>
        public bool ActivateAfterDelay(ICanActivateAfterDelay editor, DateTime deadlineReached) {
            Assert.ArgumentNotNull<ArgumentRequired>(editor, "editor");
            Assert.True<TimeBaseDelayRequired>(Delay is TimeBasedDelay, Id);

            if (((TimeBasedDelay)Delay).DelayTo != deadlineReached) {
                return false;
            }

            Apply(new IssueActivatedAfterDelayV1(editor.UserId, Id, State));
            return true;
        }

        /// <summary>
        /// Clears the delay and appends the state carried by the event, which was the state at the
        /// time of activation.
        /// </summary>
        void When(IssueActivatedAfterDelayV1 issueMarkedAsActive) {
            Delay = null;
            _statesList.AddLast(issueMarkedAsActive.State);
        }

        void When(IssueReassignedV1 issueReassigned) {
        }

        /// <summary>
        /// The new requester must be a real, non-removed collaborator, and choosing the current
        /// requester records nothing.
        /// </summary>
        public void ChangeRequester(ICanChangeRequester inviter, Collaborator newRequester) {
            Assert.ArgumentNotNull<RequesterEditorRequired>(inviter);
            Assert.ArgumentNotNull<ArgumentRequired>(newRequester, "newRequester");
            Assert.False<OnlyRealUserCanBecomeRequester>(newRequester.IsVirtualUser);
            Assert.False<NotRemovedCollaboratorRequired>(newRequester.IsRemoved);

            if (newRequester.UserId == RequesterId) {
                return;
            }

            // The assignee normally stays. With a pending invitation, the new requester becomes
            // the assignee in the event, as the comment below explains.
            var newAssigneeId = AssigneeId;
            if (PendingAssigneeInvitationId.HasValue) {
                // Attached assignee invitation must ahve been cancelled earlier,
                // when new requester(new requester must be current issue assignee) has been set.
                // Assignee invitation has new assignee and old requester assigned to it.
                // i will process cancellation of that invitation when processing this event.
                newAssigneeId = newRequester.UserId;
            }

            Apply(new RequesterSetV2(Id,
                                   TaskManager.Domain.Issues.Events.RequesterSet.Editor.WithUserId(inviter.UserId),
                                   TaskManager.Domain.Issues.Events.RequesterSet.PreviousRequester.WithUserId(RequesterId),
                                   TaskManager.Domain.Issues.Events.RequesterSet.NewRequester.WithUserId(newRequester.UserId),
                                   TaskManager.Domain.Issues.Events.RequesterSet.Assignee.WithUserId(newAssigneeId)));
        }

        /// <summary>
        /// The assignee is replaced only when the event carries one.
        /// </summary>
        void When(RequesterSetV2 requesterSet) {
            RequesterId = requesterSet.NewRequesterUserId;

            if (requesterSet.AssigneeUserId.HasValue) {
                AssigneeId = requesterSet.AssigneeUserId.Value;
            }
        }

        /// <summary>
        /// These events are accepted and change nothing in the issue.
        /// </summary>
        void When(RequesterInvitedV2 requesterInvited) {
        }

        void When(FolderAddedV1 ignore) {
        }

        void When(FolderDeletedV1 ignore) {
        }

        void When(RequesterRejectedV1 requesterRejected) {
        }

        void When(RequesterRejectionConfirmedV1 requesterRejectionConfirmed) {
        }

        void When(RequesterInvitationRevertedV2 requesterInvitationReverted) {
        }

        void When(MailReceivedV1 mailReceived) {
        }

        //***********************External Link***********************
        public void AddExternalLink(Collaborator editor, ExternalLinkType type, string url, string externalId) {
            // This overload takes a freshly generated id and delegates to the overload that
            // accepts an explicit id.
            var linkId = TaskManager.Common.EntityIdentifiers.Generator.Next();
            AddExternalLink(linkId, editor, type, url, externalId);
        }

        public void AddExternalLink(long linkId, Collaborator editor, ExternalLinkType type, string url, string externalId) {
            Assert.ArgumentNotNull<ArgumentRequired>(editor, "editor");
            Assert.ArgumentNotNull<ArgumentRequired>(url, "url");

            Apply(new ExternalLinkAddedV2(linkId, Id, type, url, externalId, editor.UserId));
        }

        /// <summary>
        /// Stores the link with its creator and the event time; the same id overwrites an earlier
        /// link.
        /// </summary>
        void When(ExternalLinkAddedV2 externalLinkAdded) {
            _externalLinks[externalLinkAdded.ExternalLinkId] = new(externalLinkAdded.ExternalLinkId, externalLinkAdded.Type, externalLinkAdded.Url, externalLinkAdded.ExternalId, externalLinkAdded.CreatedByUserId, externalLinkAdded.OccuredAt);
        }

        /// <summary>
        /// The event is recorded even for an unknown link id; the handler then changes nothing.
        /// </summary>
        public void SetExternalLinkExternalId(long externalLinkId, string externalId) {
            Assert.ArgumentNotNull<ArgumentRequired>(externalId, "externalId");

            Apply(new ExternalLinkExternalIdSetV1(externalLinkId, Id, externalId));
        }

        /// <summary>
        /// Links are immutable records, so the handler replaces the entry with a copy that has the
        /// new external id.
        /// </summary>
        void When(ExternalLinkExternalIdSetV1 externalLinkExternalIdSet) {
            if (_externalLinks.TryGetValue(externalLinkExternalIdSet.ExternalLinkId, out var existing)) {
                _externalLinks[existing.Id] = existing with { ExternalId = externalLinkExternalIdSet.ExternalId };
            }
        }

        //***********************Projekty***********************
        public void AttachProject(ICanManageProjectBelonging editor, Id<Project> projectId) {
            // An issue may belong to one project only, and a cyclic issue cannot join a project,
            // matching SetCycle's refusal of project issues.
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);
            Assert.True<IssueAttachedToDifferentProject>(!ProjectId.HasValue, $"Issue {Id} is attached to project {ProjectId}, cannot attach to project {projectId}");
            Assert.False<NonCyclicIssueRequired>(HasCycle, Id);

            Apply(new ProjectAttachedToIssueV1(Id, editor.UserId, projectId));
        }

        public void When(ProjectAttachedToIssueV1 projectAttachedToIssue) {
            ProjectId = projectAttachedToIssue.ProjectId;
        }

        /// <summary>
        /// The given project must be the one attached.
        /// </summary>
        public void DetachProject(ICanManageProjectBelonging editor, Id<Project> projectId) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);
            Assert.True<IssueNotInProject>(ProjectId.HasValue, "Cannot detach project");
            Assert.True<IssueAttachedToDifferentProject>(projectId == ProjectId.Value, $"Cannot detach project {projectId}, issue attached to project {ProjectId}");

            Apply(new ProjectDetachedFromIssueV1(Id, editor.UserId, projectId));
        }

        public void When(ProjectDetachedFromIssueV1 projectDetachedFromIssue) {
            ProjectId = null;
        }

        // Lock/unlock - project reassigned or virtual collaborators removed from project
        public void Lock(Id<User> editorId, ProjectIssueLock @lock) {
            // Applying the lock that is already held is a no-op; any other lock while locked fails
            // the assertion.
            if (ProjectLock == @lock) {
                return;
            }

            Assert.False<InvalidOperation>(IsLocked, $"Lock {ProjectLock} already applied on {Id}, cannot apply lock {@lock}");

            // Just to be sure that removed collaborators won't have issue with delays
            if (Delay != null) {
                // The delay is removed before the lock event, so a locked issue has no delay.
                Apply(new DelayRemovedV1(Id, editorId));
            }

            Apply(new IssueLockedV1(Id, editorId, @lock));
        }

        /// <summary>
        /// Stores the lock, the locking user and the event time together as IssueLock.
        /// </summary>
        public void When(IssueLockedV1 issueLocked) {
            IssueLock = new IssueLockData(issueLocked.Lock, issueLocked.LockedBy, issueLocked.OccuredAt);
        }

        // This method must be idempotent cause called in projection when collaborator removed
        // And in application layer to calculate new issue assigner after collaborator removed
        public void Unlock(Id<User> editorId, ProjectIssueLock @lock) {
            // Releasing a lock that was already released returns quietly; releasing while unlocked
            // with any other lock throws.
            if (!IsLocked) {
                if (_alreadyDisposedLocks.Contains(@lock)) {
                    // Must be ignored - ex. same project issues with the same assignee can be removed multiple times
                    return;
                }

                throw new IssueAlreadyUnlocked($"Cannot unlock already unlocked issue {Id}");
            }

            // A locked issue can only be released with the lock that is currently held.
            Assert.True<IssueLockedWithDifferentLockId>(ProjectLock == @lock, $"Cannot unlock issue {Id} with lockId {ProjectLock} with requested lockId {@lock}");
            Apply(new IssueUnlockedV1(Id, editorId, @lock));
        }

        /// <summary>
        /// Remembers the released lock so that a later duplicate Unlock with the same lock is
        /// ignored.
        /// </summary>
        public void When(IssueUnlockedV1 issueUnlocked) {
            IssueLock = null;
            _alreadyDisposedLocks.Add(issueUnlocked.Lock);
        }

        //**********************Watchers**********************

        public void AddWatcher(ICanManageIssueWatchers editor, ICollaborator watcher) {
            // The editor and the watcher are required, and virtual users cannot watch; adding an
            // existing watcher records nothing.
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);
            Assert.ArgumentNotNull<InvalidOperation>(watcher, "Watcher is required");
            Assert.False<InvalidOperation>(watcher.IsVirtualUser, "Cannot add virtual user as watcher");

            if (_watchers.ContainsKey(watcher.UserId)) {
                return;
            }

            // The event carries the full watcher list after the addition, as well as the added
            // user.
            var updatedWatchers = new List<Id<User>>(_watchers.Keys) { watcher.UserId };
            Apply(new WatcherAddedV1(Id, editor.UserId, watcher.UserId, updatedWatchers));
        }

        /// <summary>
        /// Uses Add, which throws on a duplicate key, so the ContainsKey check in AddWatcher must
        /// come first.
        /// </summary>
        void When(WatcherAddedV1 watcherAdded) {
            _watchers.Add(watcherAdded.AddedWatcherUserId, watcherAdded.OccuredAt);
        }

        /// <summary>
        /// Removing someone who is not a watcher records nothing; otherwise the event carries the
        /// remaining list.
        /// </summary>
        public void RemoveWatcher(ICanManageIssueWatchers editor, Id<User> watcherUserId) {
            Assert.ArgumentNotNull<IssueParamChangeNotAllowed>(editor);

            if (!_watchers.ContainsKey(watcherUserId)) {
                return;
            }

            var updatedWatchers = _watchers.Keys.Except(new[] { watcherUserId }).ToList();
            Apply(new WatcherRemovedV1(Id, editor.UserId, watcherUserId, updatedWatchers));
        }

        void When(WatcherRemovedV1 watcherRemoved) {
            _watchers.Remove(watcherRemoved.RemovedWatcherUserId);
        }

        /// <summary>
        /// Records the flag every time it is called; SetTitle, through TitleChangedV1, clears it
        /// again.
        /// </summary>
        public void SetTitleCorrectionAvailable() {
            Apply(new TitleCorrectionAvailableV1(this.Id));
        }

        void When(TitleCorrectionAvailableV1 titleCorrectionAvailable) {
            TitleCorrectionAvailable = true;
        }

        /// <summary>
        /// The archive helpers below turn the child collections into snapshot records for Archive.
        /// </summary>
        private IReadOnlyCollection<ArchivedIssueWatcherV1> GetWatchers() {
            return _watchers.Select(x => new ArchivedIssueWatcherV1(x.Key, x.Value)).ToArray();
        }

        private IReadOnlyCollection<ArchivedIssueExternalLinkV1> GetExternalLinks() {
            return _externalLinks.Values.Select(x => new ArchivedIssueExternalLinkV1(x.Id, x.Type, x.Url, x.ExternalId, x.CreatedByUserId, x.CreatedAt)).ToArray();
        }

        private IReadOnlyCollection<ArchivedIssueCommentV2> GetComments() {
            return _commentsCollection.Values.Select(comment =>
                new ArchivedIssueCommentV2(
                    comment.Id,
                    comment.AuthorUserId,
                    comment.GetReactions().Select(reaction =>
                        new ArchivedIssueCommentReactionV1(reaction.UserId, reaction.Reaction)).ToList(),
                    comment.GetMentions().Select(x =>
                        new ArchivedCommentMentionV1(x.MentionedText, x.MentionedType, x.MentionedId)).ToList(),
                    comment.AttachmentsIds))
                .ToList();
        }

        /// <summary>
        /// Adds only the kinds that exist, in the order recording, text, transcription; the restore
        /// handler picks each kind by type, so the order does not matter there.
        /// </summary>
        IReadOnlyCollection<DescriptionContent> GetDescriptionContents() {
            var descriptionContents = new List<DescriptionContent>();
            if (RecordingDescription is not null) {
                descriptionContents.Add(RecordingDescription);
            }
            if (TextDescription is not null) {
                descriptionContents.Add(TextDescription);
            }
            if (TranscriptionDescription is not null) {
                descriptionContents.Add(TranscriptionDescription);
            }
            return descriptionContents;
        }

        private List<ArchivedIssueChecklistItemV1> GetChecklistItems() {
            return _checklistItems.Values
                .Select(x => new ArchivedIssueChecklistItemV1(x.CreatorId, x.Id, x.Title, x.IsChecked, x.SortOrder, x.IsDeleted))
                .ToList();
        }

        /// <summary>
        /// Writes a single snapshot event holding the whole projection, including the base class's
        /// unmutated version, so the issue can later be rebuilt from this one event.
        /// </summary>
        public void Archive() {
            Apply(new IssueArchivedV5(
                this.Id,
                base.UnmutatedVersion,
                this._createdAt,
                this._attachmentsCollection.ToList(),
                this._abortedAttachments.ToList(),
                this.CreatorId,
                this._statesList.ToList(),
                this.State,
                this._cycleId,
                this.AssigneeId,
                this.RequesterId,
                this.ProjectId,
                this.Title,
                GetDescriptionContents(),
                this.DueDate,
                this.Delay,
                this._reminders.ToDictionary(x => x.Key, x => x.Value),
                GetChecklistItems(),
                this.ResolvedDate,
                this.PendingAssigneeInvitationId,
                this.WorkgroupId,
                this.WorkgroupSectionId,
                this._acknowledgedCycleOccurenceDate,
                this._descriptionLastEditDate,
                this.IsDeleted,
                _performedOccurrences.ToList(),
                IssueLock,
                _alreadyDisposedLocks.ToList(),
                GetComments(),
                GetWatchers(),
                TitleCorrectionAvailable,
                GetExternalLinks(),
                HasEmoji));
        }

        /// <summary>
        /// Rebuilds every part of the projection from the snapshot; each collection is cleared
        /// before refilling, so the snapshot replaces whatever was there instead of merging with
        /// it.
        /// </summary>
        public void When(IssueArchivedV5 issueArchived) {
            Id = issueArchived.Id;
            _createdAt = issueArchived.IssueCreatedAt;

            _attachmentsCollection.Clear();
            _attachmentsCollection.AddRange(issueArchived.Attachments);

            _abortedAttachments.Clear();
            _abortedAttachments.UnionWith(issueArchived.AbortedAttachments);

            CreatorId = issueArchived.IssueCreatorId;
            _statesList.Clear();
            foreach (var state in issueArchived.StatesHistory) {
                _statesList.AddLast(state);
            }

            // CycleId is assigned through its setter, so HasCycle is recalculated as well.
            CycleId = issueArchived.CycleId;
            AssigneeId = issueArchived.AssigneeId;
            RequesterId = issueArchived.RequesterId;
            Title = issueArchived.Title;
            TitleCorrectionAvailable = issueArchived.TitleCorrectionAvailable;
            HasEmoji = issueArchived.HasEmoji;
            // Each description kind is the first snapshot entry of its type, or null when the
            // snapshot has none.
            TextDescription = issueArchived.DescriptionContents.OfType<TextContent>().FirstOrDefault();
            RecordingDescription = issueArchived.DescriptionContents.OfType<RecordingContent>().FirstOrDefault();
            TranscriptionDescription = issueArchived.DescriptionContents.OfType<TranscriptionContent>().FirstOrDefault();
            Delay = issueArchived.Delay;
            DueDate = issueArchived.DueDate;
            IsDeleted = issueArchived.IsDeleted;
            _reminders.Clear();
            foreach (var remider in issueArchived.Reminders) {
                _reminders.Add(remider.Key, remider.Value);
            }

            _checklistItems.Clear();
            foreach (var checklistItem in issueArchived.ChecklistItems) {
                // Checklist items are rebuilt from their snapshot data, including deleted ones,
                // and receive the archive event.
                _checklistItems.Add(checklistItem.Id, new ChecklistItem(checklistItem.Id, issueArchived.Id,
                    checklistItem.CreatorUserId, checklistItem.Title, checklistItem.SortOrder,
                    checklistItem.IsChecked, checklistItem.IsDeleted,
                    issueArchived));
            }
            _performedOccurrences.Clear();
            _performedOccurrences.UnionWith(issueArchived.PerformedCycleOccurrences);
            ResolvedDate = issueArchived.ResolvedAt;
            _pendingAssigneeInvitationId = issueArchived.AssigneeInvitationId;
            WorkgroupId = issueArchived.WorkgroupId;
            WorkgroupSectionId = issueArchived.WorkgroupSectionId;
            _descriptionLastEditDate = issueArchived.DescriptionLastEditDate;
            ProjectId = issueArchived.ProjectId;
            IssueLock = issueArchived.IssueLock;
            _alreadyDisposedLocks.Clear();
            _alreadyDisposedLocks.UnionWith(issueArchived.AlreadyDisposedLocks);
            _acknowledgedCycleOccurenceDate = issueArchived.AcknowledgedCycleOccurenceDate;
            _commentsCollection.Clear();
            foreach (var comment in issueArchived.Comments) {
                // Comments are rebuilt with their reactions and mentions; a null mention list in
                // the snapshot stays null.
                _commentsCollection.Add(comment.Id, new Comment(issueArchived.Id, comment.Id, comment.AuthorUserId, comment.Reactions.Select(x => new CommentReaction(x.Reaction, x.UserId)).ToList(), comment.Mentions?.Select(x => new CommentMention(x.MentionedText, x.MentionedType, x.MentionedId)).ToList(), comment.AttachmentIds, issueArchived));
            }
            _watchers.Clear();
            foreach (var watcher in issueArchived.Watchers) {
                _watchers[watcher.WatcherUserId] = watcher.AddedAt;
            }
            _externalLinks.Clear();
            // A snapshot without external links is treated as an empty list.
            foreach (var link in issueArchived.ExternalLinks ?? Array.Empty<ArchivedIssueExternalLinkV1>()) {
                _externalLinks[link.Id] = new(link.Id, link.Type, link.Url, link.ExternalId, link.CreatedByUserId, link.CreatedAt);
            }
        }

        /// <summary>
        /// Drops seconds and fractions and keeps the Kind; for example, 10:15:42.300 becomes
        /// 10:15:00.
        /// </summary>
        static DateTime DateTimeWithMinutePrecision(DateTime remindAt) {
            return new DateTime(remindAt.Year, remindAt.Month, remindAt.Day, remindAt.Hour, remindAt.Minute, 0, remindAt.Kind);
        }

        /// <summary>
        /// Requester and Assignee wrap a user id in separate types, so the creating constructors
        /// take the two roles as different parameter types.
        /// </summary>
        public class Requester {
            public Id<User> UserId { get; }

            public Requester(Id<User> userId) {
                UserId = userId;
            }
        }

        public class Assignee {
            public Id<User> UserId { get; }

            public Assignee(Id<User> userId) {
                UserId = userId;
            }
        }
    }
}
