/*
 * Event-sourced aggregate holding the activity history of one issue. Each Add method first
 * reserves an activity id through GenerateActivityId, which applies an ActivityIdGeneratedV1
 * event. It then applies a SharedActivityAppendedV1 or PrivateActivityAppendedV1 event wrapping
 * the new activity. Fields change only inside When handlers, so the stream's state depends only on
 * the events applied to it. Archive packs the whole state into one event whose handler restores
 * every field from it.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.IssueActivities.Activities;
using TaskManager.Domain.IssueActivities.Events;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueActivities;

public sealed class IssueActivityStream : EventSourcedEntity<IssueActivityStream>, IAggregateRoot
{
    public override Id<IssueActivityStream> Id { get; protected set; }

    /// <summary>
    /// Set from the creation or archive event and stamped onto every appended event and almost
    /// every activity.
    /// </summary>
    private Id<Issue> IssueId { get; set; }

    /// <summary>
    /// Written only by the archive handler; Archive passes its current value into the snapshot.
    /// </summary>
    private Id<User> OwnerUserId { get; set; }

    /// <summary>
    /// Holds the last counter handed out; starting at 1 means the first generated id ends in ":2".
    /// </summary>
    private int _activityIdCounter = 1;
    
    /// <summary>
    /// Kept in the order the append events were applied; private and shared entries share this one
    /// list.
    /// </summary>
    private List<ActivityStreamItem> _activities = new List<ActivityStreamItem>();

    /// <summary>
    /// Id and IssueId are set only by the creation event's handler, and the Add methods rely on
    /// both when building activity ids and events.
    /// </summary>
    public IssueActivityStream(Id<IssueActivityStream> id, Id<Issue> issueId)
    {
        Apply(new IssueActivityStreamCreatedV1(id, issueId));
    }

    #region Constructor for reconstituting aggregate

    /// <summary>
    /// Rebuilds a stream from stored events; the stream version is handed to the base type
    /// unchanged.
    /// </summary>
    public IssueActivityStream(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    #endregion Constructor for reconstituting aggregate

    #region Applying events

    /// <summary>
    /// Only Id and IssueId are set here; the counter keeps its initial 1 and the list stays empty.
    /// </summary>
    private void When(IssueActivityStreamCreatedV1 activityStreamCreated)
    {
        Id = activityStreamCreated.Id;
        IssueId = activityStreamCreated.IssueId;
    }

    /// <summary>
    /// Shared entries carry a null recipient and take their time from the event's OccuredAt.
    /// </summary>
    private void When(SharedActivityAppendedV1 activityAppended)
    {
        this._activities.Add(ActivityStreamItem.Shared(activityAppended.Activity, activityAppended.OccuredAt));
    }

    private void When(PrivateActivityAppendedV1 activityAppended)
    {
        this._activities.Add(ActivityStreamItem.Private(activityAppended.RecipientUserId, activityAppended.Activity, activityAppended.OccuredAt));
    }

    /// <summary>
    /// Puts the current version, owner, issue, activity list and counter into one event, so the
    /// stream's state can be read from that event alone.
    /// </summary>
    public void Archive()
    {
        Apply(new ActivityStreamArchivedV1(Id, UnmutatedVersion, OwnerUserId, IssueId, _activities, _activityIdCounter));
    }

    /// <summary>
    /// Sets every field from the snapshot and copies the activities into a new list, so later
    /// appends leave the list held by the event untouched.
    /// </summary>
    private void When(ActivityStreamArchivedV1 archivedActivityStream)
    {
        IssueId = archivedActivityStream.IssueId;
        Id = archivedActivityStream.ActivityStreamId;
        OwnerUserId = archivedActivityStream.OwnerUserId;
        _activityIdCounter = archivedActivityStream.ActivityIdCounter;
        _activities = new List<ActivityStreamItem>(archivedActivityStream.Activities);
    }

    #endregion

    /// <summary>
    /// Unlike the other Add methods, takes the issue id from the caller rather than from the
    /// stream's IssueId.
    /// </summary>
    public void AddIssueCreated(Id<User> editorUserId, Id<Issue> issueId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueCreatedActivity(activityId, issueId, editorUserId));
    }

    public void AddDescriptionChanged(Id<User> editorUserId)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueDescriptionChangedActivity(activityId
            , IssueId
            , editorUserId));
    }

    public void AddTitleChanged(Id<User> editorUserId, string oldTitle, string newTitle)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueTitleChangedActivity(activityId
            , IssueId
            , editorUserId
            , oldTitle
            , newTitle));
    }

    /// <summary>
    /// A due date set where there was none before.
    /// </summary>
    public void AddDueDateSet(Id<User> editorUserId, DateOnly dueDate)
        => AddDueDateSet(editorUserId, dueDate, null);

    /// <summary>
    /// Passing an earlier date records a change of due date; the two-argument overload passes null
    /// instead.
    /// </summary>
    public void AddDueDateSet(Id<User> editorUserId, DateOnly dueDate, DateOnly? previousDueDate)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new DueDateSetActivity(activityId
            , IssueId
            , editorUserId
            , dueDate
            , previousDueDate));
    }

    public void AddDueDateRemoved(Id<User> editorUserId)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new DueDateRemovedActivity(activityId
            , IssueId
            , editorUserId));
    }

    /// <summary>
    /// Assignee comes before requester here, while AddHelpRequestedCancelled and AddIssueDelegated
    /// take the requester first; arguments are passed through in the order given.
    /// </summary>
    public void AddHelpRequested(Id<User> editorUserId, Id<User> assigneeUserId, Id<User> requesterUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new HelpRequestedActivity(activityId, IssueId, editorUserId, assigneeUserId, requesterUserId));
    }

    public void AddHelpRequestedCancelled(Id<User> editorUserId, Id<User> requesterUserId, Id<User> assigneeUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new HelpRequestCancelledActivity(activityId, IssueId, editorUserId, requesterUserId, assigneeUserId));
    }

    public void AddHelpProvided(Id<User> editorUserId, Id<User> assigneeUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new HelpProvidedActivity(activityId, IssueId, editorUserId, assigneeUserId));
    }

    public void AddIssueDelegated(Id<User> editorUserId, Id<User> requesterUserId, Id<User> assigneeUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueDelegatedActivity(activityId, IssueId, editorUserId, requesterUserId, assigneeUserId));
    }

    public void AddDelegationCancelled(Id<User> editorUserId, Id<User> assigneeUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueDelegationCancelledActivity(activityId, IssueId, editorUserId, assigneeUserId));
    }

    /// <summary>
    /// Private: reached only from AddAssigneeInvitationCancelled when an assignee was still
    /// pending.
    /// </summary>
    private void AddDelegationReverted(Id<User> editorUserId, Id<User> pendingAssigneeUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueDelegationRevertedActivity(activityId, IssueId, editorUserId, pendingAssigneeUserId));
    }

    /// <summary>
    /// An invitation cancelled with no assignee pending.
    /// </summary>
    public void AddAssigneeInvitationCancelled(Id<User> editorUserId)
        => AddAssigneeInvitationCancelled(editorUserId, null);

    /// <summary>
    /// With a pending assignee, the cancellation is recorded as a delegation-reverted activity
    /// naming that user. Only without one is an AssigneeInvitationCancelledActivity appended.
    /// Either path uses exactly one activity id.
    /// </summary>
    public void AddAssigneeInvitationCancelled(Id<User> editorUserId, Id<User>? pendingAssigneeUserId)
    {
        if (pendingAssigneeUserId.HasValue)
        {
            AddDelegationReverted(editorUserId, pendingAssigneeUserId.Value);
            return;
        }

        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new AssigneeInvitationCancelledActivity(activityId, IssueId, editorUserId));
    }

    public void AddAcceptedByAssignee(Id<User> editorUserId, Id<User> assigneeUserId, Id<User> requesterUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new AcceptedByAssigneeActivity(activityId, IssueId, editorUserId, assigneeUserId, requesterUserId));
    }

    public void AddAssigneeInvitationRejected(Id<User> editorUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new RejectedByAssigneeActivity(activityId, IssueId, editorUserId));
    }

    public void AddMovedToReview(Id<User> editorUserId, Id<User> requesterUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueMovedToReviewActivity(activityId, IssueId, editorUserId, requesterUserId));
    }

    public void AddIssueResolved(Id<User> editorUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueResolvedActivity(activityId, IssueId, editorUserId));
    }

    public void AddIssueReopened(Id<User> editorUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueReopenedActivity(activityId, IssueId, editorUserId));
    }

    public void AddReviewDeclined(Id<User> editorUserId, Id<User> assigneeUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueReviewDeclinedActivity(activityId, IssueId, editorUserId, assigneeUserId));
    }

    public void AddReviewWithdrawn(Id<User> editorUserId)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueReviewWithdrawnActivity(activityId, IssueId, editorUserId));
    }

    /// <summary>
    /// No editor is recorded; the activity is built from only its id and the issue id.
    /// </summary>
    public void AddIssueRepeated()
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        ApplyActivityAppended(new IssueRepeatedActivity(activityId, IssueId));
    }

    /// <summary>
    /// The comment's author becomes the activity's editor, while issueOwnerUserId is stored as its
    /// owner.
    /// </summary>
    public void AddCommentCreated(Id<User> issueOwnerUserId, IComment comment)
    {
        Id<IIssueActivity> activityId = GenerateActivityId();
        Id<IIssueActivity> guardedActivityId = activityId;
        var guardedIssueId = IssueId;
        var guardedOwnerUserId = issueOwnerUserId;
        var guardedEditorUserId = comment.AuthorUserId;
        Id<Comment> guardedCommentId = comment.Id;
        // Only the first attachment id is kept; the result is null when the attachment list is
        // null.
        var guardedAttachmentsId = comment?.AttachmentsIds?.FirstOrDefault();
        var guardedContents = comment.Contents;

        ApplyActivityAppended(new CommentCreatedActivity(guardedActivityId, guardedIssueId, guardedOwnerUserId, guardedEditorUserId, guardedCommentId, guardedAttachmentsId, guardedContents));
    }

    public void AddCommentTextChanged(Id<User> editorUserId, Id<Comment> commentId, string text)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new CommentTextChangedActivity(activityId
            , IssueId
            , editorUserId
            , commentId
            , text));
    }

    public void AddCommentTranscriptionChanged(Id<User> editorUserId, Id<Comment> commentId, string text, double? confidence)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new CommentTranscriptionChangedActivity(activityId
            , IssueId
            , editorUserId
            , commentId
            , text
            , confidence));
    }

    public void AddCommentRemoved(Id<User> editorUserId, Id<Comment> commentId)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new CommentRemovedActivity(activityId
            , IssueId
            , editorUserId
            , commentId));
    }

    /// <summary>
    /// Appended as a private entry for visibleToUserId rather than a shared one.
    /// </summary>
    public void AddIssueActivatedAfterDelay(Id<User> visibleToUserId)
    {
        var activityId = GenerateActivityId();
        ApplyPrivateActivityAppended(visibleToUserId, new IssueActivatedAfterDelayActivity(activityId, IssueId));
    }

    public void AddAttachmentAdded(Id<User> ownerUserId, Id<User> editorUserId, long attachmentId, string name, bool isThumbnailAvailable)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new AttachmentAddedActivity(activityId
            , IssueId
            , ownerUserId
            , editorUserId
            , attachmentId
            , name
            , isThumbnailAvailable));
    }

    public void AddAttachmentRemoved(Id<User> editorUserId, long attachmentId, string name)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new AttachmentRemovedActivity(activityId
            , IssueId
            , editorUserId
            , attachmentId
            , name));
    }

    public void AddChecklistItemChecked(Id<User> editorUserId, Id<ChecklistItem> checklistItemId, string title)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new ChecklistItemCheckedActivity(activityId
            , IssueId
            , editorUserId
            , checklistItemId
            , title));
    }

    /// <summary>
    /// Appended privately to the editor; like the mail activity below, the activity holds only its
    /// id and no issue id.
    /// </summary>
    public void AddReminderActivated(Id<User> editorUserId)
    {
        var activityId = GenerateActivityId();
        ApplyPrivateActivityAppended(editorUserId, new ReminderActivatedActivity(activityId));
    }

    public void AddMailReceived(Id<User> recipientUserId)
    {
        var activityId = GenerateActivityId();
        ApplyPrivateActivityAppended(recipientUserId, new MailReceivedActivity(activityId));
    }

    public void AddRequesterChanged(Id<User> editorUserId, Id<User> newRequesterUserId)
    {
        var activityId = GenerateActivityId();
        ApplyActivityAppended(new RequesterChangedActivity(activityId
            , IssueId
            , editorUserId
            , newRequesterUserId));
    }

    /// <summary>
    /// Appends two private entries with two ids: the pinging user's entry names the pinged user,
    /// and the pinged user's entry names the pinging one. From a counter of 4 they get ids ending
    /// ":5" and ":6". This works because Apply updates the counter between the two
    /// GenerateActivityId calls.
    /// </summary>
    public void AddUserPinged(Id<User> pingingUserUserId, Id<User> pingedUserUserId)
    {
        ApplyPrivateActivityAppended(pingingUserUserId, new PingedByYouActivity(GenerateActivityId(), pingedUserUserId));
        ApplyPrivateActivityAppended(pingedUserUserId, new YouHaveBeenPingedActivity(GenerateActivityId(), pingingUserUserId));
    }

    /// <summary>
    /// Unlike AddUserPinged, a single shared entry names both users.
    /// </summary>
    public void AddUserPingedPublicly(Id<User> pingingUserUserId, Id<User> pingedUserUserId)
    {
        ApplyActivityAppended(new UserPingedPubliclyActivity(GenerateActivityId(), pingingUserUserId, pingedUserUserId));
    }

    /// <summary>
    /// Every shared append carries the stream and issue ids, with the activity itself inside the
    /// event.
    /// </summary>
    private void ApplyActivityAppended(IIssueActivity activity)
    {
        Apply(new SharedActivityAppendedV1(Id, IssueId, activity));
    }

    /// <summary>
    /// Same as the shared append, but the event also names the one recipient whose private entry it
    /// creates.
    /// </summary>
    private void ApplyPrivateActivityAppended(Id<User> recipientUserId, IIssueActivity activity)
    {
        Apply(new PrivateActivityAppendedV1(Id, IssueId, recipientUserId, activity));
    }

    /// <summary>
    /// Builds "&lt;stream id&gt;:&lt;counter+1&gt;", e.g. "s1:2" on a fresh stream. It applies
    /// ActivityIdGeneratedV1 before returning, so each activity event is preceded by its id event.
    /// Because _activityIdCounter changes only in that event's handler, two calls in a row give
    /// distinct ids only once Apply has run the handler. IssueActivityIdsComparer parses the part
    /// after the last colon back into the counter.
    /// </summary>
    private Id<IIssueActivity> GenerateActivityId()
    {
        var next = _activityIdCounter + 1;
        var newId = new Id<IIssueActivity>($"{Id.Value}:{next}");
        Apply(new ActivityIdGeneratedV1(Id, next));
        return newId;
    }

    /// <summary>
    /// The event's counter replaces the field rather than incrementing it, so replay restores the
    /// exact last value.
    /// </summary>
    private void When(ActivityIdGeneratedV1 activityIdGenerated)
    {
        _activityIdCounter = activityIdGenerated.Counter;
    }
}
