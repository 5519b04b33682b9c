/*
 * Keeps a per-issue IssueDetailsView read model in step with issue, checklist, cycle, lifecycle
 * and help-request domain events. Each handler finds the view by issue id through By.ViewId and
 * hands the projection writer a lambda that changes the view. It uses Initialize for the two
 * events that build a view, Update for most field changes, SetSingle for cycle, lifecycle-stage
 * and help-request events, and Remove when creation or archival is reverted. A few handlers first
 * compare the event's user with the injected UserProfile and skip events about other users, so
 * per-user fields such as the delay reflect only the profile's own user. The private Map overloads
 * turn domain enums and archived checklist items into read-model types.
 */
using static TaskManager.Infrastructure.DomainEventsObservers.Specifications.IssueDetailsViews;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Text;
using TaskManager.Domain.Issues.Checklists.Events;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationCancelled;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationDetached;
using TaskManager.Domain.Issues.Events.DueDateRemoved;
using TaskManager.Domain.Issues.Events.DueDateSet;
using TaskManager.Domain.Issues.Events.EmojiAdded;
using TaskManager.Domain.Issues.Events.IssueAccepted;
using TaskManager.Domain.Issues.Events.IssueActivatedAfterDelay;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.TitleChanged;
using TaskManager.Domain.Issues.Events.IssueCycleRemoved;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Domain.Issues.Events.IssueDelegated;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using TaskManager.Domain.Issues.Events.IssueMovedToReview;
using TaskManager.Domain.Issues.Events.IssueRejected;
using TaskManager.Domain.Issues.Events.IssueReminderRemoved;
using TaskManager.Domain.Issues.Events.IssueReminderSet;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Events.IssueReviewDeclined;
using TaskManager.Domain.Issues.Events.IssueReviewWithdrawn;
using TaskManager.Domain.Issues.Events.IssueReassigned;
using TaskManager.Domain.Issues.Events.IssueAssigneeSet;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;
using TaskManager.Domain.Issues.Events.WorkgroupDetachedFromIssue;
using TaskManager.Domain.Issues.Events.TitleCorrectionAvailable;
using TaskManager.Domain.IssueLifecycles.Events;
using TaskManager.Domain.IssueLifecycles.IssueLifecycleStageChanged;
using TaskManager.Domain.IssueLifecycles.IssueMovedToAnytimeStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToSoonStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToTodayStage;
using TaskManager.Domain.IssueLifecycles.IssueMovedToTomorrowStage;
using TaskManager.Domain.Cycles.Events.CycleReminderRemoved;
using TaskManager.Domain.Cycles.Events.CycleReminderSet;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpProvided;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequested;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestCancelled;
using TaskManager.Domain.IssueHelpRequests.Events.IssueHelpRequestsReset;
using TaskManager.Domain.Issues.Events.DelayRemoved;
using TaskManager.Domain.Issues.Events.DelaySet;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using IssueState = TaskManager.ReadModel.Issues.Views.IssueState;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueDetailsEventsObserver : UserDomainEventsObserver<IssueDetailsEventsObserver>
{
    /// <summary>
    /// Upper bound passed to the shortener for every title write: archive, creation, title change
    /// and emoji addition.
    /// </summary>
    private const int IssueTitleMaxLength = 250;
    /// <summary>
    /// Target of every handler. Each call names a view by id, gives a lambda that changes it, and
    /// gives either the event or a change source.
    /// </summary>
    private readonly MaterializedViewProjectionWriter<IssueDetailsView> _writer;
    /// <summary>
    /// The user this observer projects for. It is compared with event user ids in the delay and
    /// activation handlers and passed to IsIssueCollaborator when an issue is delegated or
    /// reassigned.
    /// </summary>
    private readonly UserProfile _userProfile;
    /// <summary>
    /// Shortens titles to IssueTitleMaxLength before they are stored.
    /// </summary>
    private readonly IShortenString _shortener;
    /// <summary>
    /// Makes the external change source that the cycle-set and reassignment handlers pass in place
    /// of their event.
    /// </summary>
    private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;
    /// <summary>
    /// Builds the description recording URL from an attachment id, the issue creator id and the
    /// issue id.
    /// </summary>
    private readonly ICreateIssueRecordingUrl _issueRecordingUrlGenerator;

    /// <summary>
    /// The same UserProfile goes to the base observer and is also kept here for the user checks in
    /// the handlers.
    /// </summary>
    public IssueDetailsEventsObserver(
        MaterializedViewProjectionWriter<IssueDetailsView> writer,
        UserProfile userProfile,
        IShortenString shortener,
        ICreateMaterializedViewChangeSource changeSourceFactory,
        ICreateIssueRecordingUrl issueRecordingUrlGenerator
    )
        : base(userProfile)
    {
        _writer = writer;
        _userProfile = userProfile;
        _shortener = shortener;
        _changeSourceFactory = changeSourceFactory;
        _issueRecordingUrlGenerator = issueRecordingUrlGenerator;
    }

    /// <summary>
    /// Rebuilds the whole view from an archived issue snapshot, so this one event carries every
    /// field that the other handlers set one at a time.
    /// </summary>
    public void When(IssueArchivedV5 issueArchived)
    {
        _writer.Initialize(
            By.ViewId(issueArchived.Id),
            (v, e) =>
            {
                // Only the first content of each kind (text, recording, transcription) is used.
                // Any further entries of the same kind are ignored, and a missing kind leaves its
                // view fields null.
                var description = e.DescriptionContents.OfType<TextContent>().FirstOrDefault();
                var descriptionRecording = e.DescriptionContents
                    .OfType<RecordingContent>()
                    .FirstOrDefault();
                var descriptionTranscription = e.DescriptionContents
                    .OfType<TranscriptionContent>()
                    .FirstOrDefault();

                var descriptionRecordingUrl = descriptionRecording is not null
                    ? _issueRecordingUrlGenerator.CreateDescriptionRecordingUrl(
                        descriptionRecording.AttachmentId.ToString(),
                        issueArchived.IssueCreatorId,
                        issueArchived.Id
                    )
                    : null;

                v.Id = issueArchived.Id;
                v.CreatedAt = issueArchived.IssueCreatedAt;
                v.CreatorId = e.IssueCreatorId.Value;
                v.AssigneeId = e.AssigneeId.Value;
                v.RequesterId = e.RequesterId.Value;
                // Titles longer than IssueTitleMaxLength (250) are cut by the shortener, the same
                // way as in the live title handlers.
                v.Title = _shortener.ShortenString(e.Title, IssueTitleMaxLength);
                v.TitleCorrectionAvailable = issueArchived.TitleCorrectionAvailable;
                v.DescriptionText = description?.Text;
                v.DescriptionRecordingUrl = descriptionRecordingUrl;
                v.DescriptionRecordingAttachmentId = descriptionRecording?.AttachmentId;
                v.DescriptionTranscription = descriptionTranscription?.Text;
                v.DescriptionTranscriptionConfidence = descriptionTranscription?.Confidence;
                v.DescriptionLastEditDate = issueArchived.DescriptionLastEditDate;
                // Live handlers derive the state from many events. Here it comes straight from the
                // snapshot's CurrentState through the enum cast in Map.
                v.State = Map(issueArchived.CurrentState);
                // A missing due date stays null rather than becoming a default DateTime.
                v.DueDate = e.DueDate.HasValue ? e.DueDate.Value.ToDateTime() : null;
                // A TimeBasedDelay gives its DelayTo with InfiniteDelay false. An InfiniteDelay
                // gives a null date with true. Any other delay, or none, gives null and false.
                v.DelayDate = (e.Delay as TimeBasedDelay)?.DelayTo;
                v.InfiniteDelay = e.Delay is InfiniteDelay;
                v.CycleId = e.CycleId?.Value;
                // Keys are the raw user id values. ToDictionary throws if two reminder keys share
                // the same Value.
                v.Reminders = e.Reminders.ToDictionary(x => x.Key.Value, x => x.Value.ReminderDate);
                // Uses the checklist Map overload, which unlike ChecklistItemCreatedV1 also
                // carries each item's IsDeleted flag.
                v.ChecklistItems = e.ChecklistItems.Select(Map).ToList();
                v.IsDeleted = e.IsDeleted;
                v.ResolvedAt = e.ResolvedAt;
                v.AssigneeInvitationId = e.AssigneeInvitationId?.Value;
                v.WorkgroupId = e.WorkgroupId?.Value;
            },
            issueArchived
        );
    }

    /// <summary>
    /// Undoing an archival drops the view for the issue id.
    /// </summary>
    public void Revert(IssueArchivedV5 issueArchived)
    {
        _writer.Remove(By.ViewId(issueArchived.Id), issueArchived);
    }

    /// <summary>
    /// Seeds the view from a newly created issue. Title correction starts as unavailable.
    /// </summary>
    public void When(IssueCreatedV3 issueCreated)
    {
        _writer.Initialize(
            By.ViewId(issueCreated.Id),
            (v, e) =>
            {
                v.CreatedAt = e.OccuredAt;
                v.AssigneeId = e.AssigneeId.Value;
                v.CreatorId = e.CreatorId.Value;
                v.RequesterId = e.RequesterId.Value;
                v.Id = e.Id;
                v.Title = _shortener.ShortenString(e.Title, IssueTitleMaxLength);
                v.TitleCorrectionAvailable = false;
                // The creation state is applied only while the view's CycleId is unspecified. If a
                // cycle-set event has already written a cycle id and state into this view, that
                // state is kept.
                if (Id.IsUnspecified(v.CycleId))
                {
                    v.State = Map(e.State);
                }
            },
            issueCreated
        );
    }

    /// <summary>
    /// Undoing creation drops the view for the issue id.
    /// </summary>
    public void Revert(IssueCreatedV3 issueCreated)
    {
        _writer.Remove(By.ViewId(issueCreated.Id), issueCreated);
    }

    /// <summary>
    /// Each description change, whether text, transcription or recording, also stamps
    /// DescriptionLastEditDate with the event's OccuredAt.
    /// </summary>
    public void When(TextDescriptionChangedV1 descriptionChanged)
    {
        _writer.Update(
            By.ViewId(descriptionChanged.IssueId),
            (view, e) =>
            {
                view.DescriptionText = e.Content.Text;
                view.DescriptionLastEditDate = e.OccuredAt;
            },
            descriptionChanged
        );
    }

    /// <summary>
    /// Clears only the text part of the description. The recording and transcription fields are
    /// left as they are.
    /// </summary>
    public void When(TextDescriptionRemovedV1 descriptionChanged)
    {
        _writer.Update(
            By.ViewId(descriptionChanged.IssueId),
            (view, e) =>
            {
                view.DescriptionText = null;
                view.DescriptionLastEditDate = e.OccuredAt;
            },
            descriptionChanged
        );
    }

    /// <summary>
    /// Reads the new transcription from the captured event rather than the lambda's e. Text and
    /// confidence are replaced together.
    /// </summary>
    public void When(TranscriptionDescriptionChangedV1 transcriptionDescriptionChanged)
    {
        _writer.Update(
            By.ViewId(transcriptionDescriptionChanged.IssueId),
            (view, e) =>
            {
                view.DescriptionTranscription = transcriptionDescriptionChanged.Content.Text;
                view.DescriptionTranscriptionConfidence =
                    transcriptionDescriptionChanged.Content.Confidence;
                view.DescriptionLastEditDate = e.OccuredAt;
            },
            transcriptionDescriptionChanged
        );
    }

    /// <summary>
    /// The recording URL is rebuilt from the new attachment id, the creator and the issue id, so
    /// the URL and the attachment id always change together.
    /// </summary>
    public void When(RecordingDescriptionChangedV1 recordingDescriptionChanged)
    {
        _writer.Update(
            By.ViewId(recordingDescriptionChanged.IssueId),
            (view, e) =>
            {
                var descriptionRecordingUrl =
                    _issueRecordingUrlGenerator.CreateDescriptionRecordingUrl(
                        recordingDescriptionChanged.Content.AttachmentId.ToString(),
                        recordingDescriptionChanged.IssueCreatorId,
                        recordingDescriptionChanged.IssueId
                    );

                view.DescriptionRecordingUrl = descriptionRecordingUrl;
                view.DescriptionRecordingAttachmentId =
                    recordingDescriptionChanged.Content.AttachmentId;
                view.DescriptionLastEditDate = e.OccuredAt;
            },
            recordingDescriptionChanged
        );
    }

    /// <summary>
    /// Clears the transcription text and its confidence together, so a confidence never remains
    /// without text.
    /// </summary>
    public void When(TranscriptionDescriptionRemovedV1 transcriptionDescriptionRemoved)
    {
        _writer.Update(
            By.ViewId(transcriptionDescriptionRemoved.IssueId),
            (view, e) =>
            {
                view.DescriptionTranscription = null;
                view.DescriptionTranscriptionConfidence = null;
                view.DescriptionLastEditDate = e.OccuredAt;
            },
            transcriptionDescriptionRemoved
        );
    }

    /// <summary>
    /// Clears the URL and the attachment id together. Other description parts are kept.
    /// </summary>
    public void When(RecordingDescriptionRemovedV1 recordingDescriptionRemoved)
    {
        _writer.Update(
            By.ViewId(recordingDescriptionRemoved.IssueId),
            (view, e) =>
            {
                view.DescriptionRecordingUrl = null;
                view.DescriptionRecordingAttachmentId = null;
                view.DescriptionLastEditDate = e.OccuredAt;
            },
            recordingDescriptionRemoved
        );
    }

    public void When(TitleChangedV1 titleChanged)
    {
        _writer.Update(
            By.ViewId(titleChanged.IssueId),
            (view, e) =>
            {
                view.Title = _shortener.ShortenString(e.Title, IssueTitleMaxLength);
                view.TitleCorrectionAvailable = false;
            },
            titleChanged
        );
    }

    /// <summary>
    /// Only replaces the title with the event's NewTitle. Unlike TitleChangedV1 it leaves
    /// TitleCorrectionAvailable untouched.
    /// </summary>
    public void When(EmojiAddedV1 emojiAdded)
    {
        _writer.Update(
            By.ViewId(emojiAdded.IssueId),
            (view, e) =>
            {
                view.Title = _shortener.ShortenString(e.NewTitle, IssueTitleMaxLength);
            },
            emojiAdded
        );
    }

    public void When(DueDateSetV1 dueDateSet)
    {
        _writer.Update(
            By.ViewId(dueDateSet.IssueId),
            (view, e) => view.DueDate = e.DueDate,
            dueDateSet
        );
    }

    public void When(DueDateRemovedV1 dueDateRemoved)
    {
        _writer.Update(
            By.ViewId(dueDateRemoved.IssueId),
            (view, e) => view.DueDate = null,
            dueDateRemoved
        );
    }

    /// <summary>
    /// The delay is per user. Events whose CollaboratorId is not the profile's user are skipped
    /// before the view is touched.
    /// </summary>
    public void When(DelaySetV1 delaySet)
    {
        if (_userProfile.UserId != delaySet.CollaboratorId)
            return;

        _writer.Update(
            By.ViewId(delaySet.IssueId),
            (view, e) =>
            {
                // The two cases keep DelayDate and InfiniteDelay mutually exclusive. A delay of
                // any other type matches neither case and leaves both fields unchanged.
                switch (e.Delay)
                {
                    case TimeBasedDelay timeBasedDelay:
                    {
                        view.DelayDate = timeBasedDelay.DelayTo;
                        view.InfiniteDelay = false;
                        return;
                    }
                    case InfiniteDelay _:
                    {
                        view.DelayDate = null;
                        view.InfiniteDelay = true;

                        return;
                    }
                }
            },
            delaySet
        );
    }

    /// <summary>
    /// Unlike DelaySetV1 there is no user check, so any removal clears both delay fields.
    /// </summary>
    public void When(DelayRemovedV1 delayRemoved)
    {
        _writer.Update(
            By.ViewId(delayRemoved.IssueId),
            (view, e) =>
            {
                view.DelayDate = null;
                view.InfiniteDelay = false;
            },
            delayRemoved
        );
    }

    public void When(IssueAcceptedV1 issueAccepted)
    {
        _writer.Update(
            By.ViewId(issueAccepted.IssueId),
            (view, e) => view.State = Map(e.State),
            issueAccepted
        );
    }

    /// <summary>
    /// Delegation sets the new assignee and state and always clears the delay, both the date and
    /// the infinite flag.
    /// </summary>
    public void When(IssueDelegatedV3 issueDelegated)
    {
        _writer.Update(
            By.ViewId(issueDelegated.IssueId),
            (view, e) =>
            {
                view.AssigneeId = e.AssigneeId.Value;
                view.State = Map(e.State);
                view.DelayDate = null;
                view.InfiniteDelay = false;

                // A view soft-deleted earlier is restored only when IsIssueCollaborator reports
                // the profile's user as a collaborator on this view.
                if (view.IsIssueCollaborator(_userProfile.UserId))
                {
                    view.IsDeleted = false;
                }
            },
            issueDelegated
        );
    }

    public void When(IssueDelegationRevertedV2 issueDelegationReverted)
    {
        _writer.Update(
            By.ViewId(issueDelegationReverted.IssueId),
            (view, e) =>
            {
                view.AssigneeId = e.AssigneeId.Value;
                view.State = Map(e.State);
            },
            issueDelegationReverted
        );
    }

    /// <summary>
    /// The assignee falls back to the event's NewAssigneeId, and the state comes from the event.
    /// </summary>
    public void When(IssueAssigneeInvitationCancelledV1 @event)
    {
        _writer.Update(
            By.ViewId(@event.IssueId),
            (view, e) =>
            {
                view.AssigneeId = e.NewAssigneeId.Value;
                view.State = Map(e.State);
            },
            @event
        );
    }

    public void When(IssueAssigneeInvitationAttachedV4 @event)
    {
        _writer.Update(
            By.ViewId(@event.IssueId),
            (view, e) =>
            {
                view.AssigneeInvitationId = e.InvitationId;
                view.State = Map(@event.State);
            },
            @event
        );
    }

    /// <summary>
    /// Only the invitation link is cleared. The assignee and the state stay as they are.
    /// </summary>
    public void When(IssueAssigneeInvitationDetachedV2 invitationDetached)
    {
        _writer.Update(
            By.ViewId(invitationDetached.IssueId),
            (view, e) => view.AssigneeInvitationId = null,
            invitationDetached
        );
    }

    /// <summary>
    /// Accepting the assignment clears the pending invitation and undoes any soft delete.
    /// </summary>
    public void When(IssueAssigneeAcceptedV2 assigneeAccepted)
    {
        _writer.Update(
            By.ViewId(assigneeAccepted.IssueId),
            (view, e) =>
            {
                view.AssigneeId = e.AssigneeId.Value;
                view.AssigneeInvitationId = null;
                view.IsDeleted = false;

                // Only Pending moves to Open. Any other state is left alone, so an issue already
                // InReview stays InReview.
                if (view.State == IssueState.Pending)
                {
                    view.State = IssueState.Open;
                }
            },
            assigneeAccepted
        );
    }

    /// <summary>
    /// NewAssigneeId is assigned directly, without the .Value unwrapping used by the other assignee
    /// handlers.
    /// </summary>
    public void When(IssueRejectedV2 issueRejected)
    {
        _writer.Update(
            By.ViewId(issueRejected.IssueId),
            (view, e) =>
            {
                view.AssigneeId = e.NewAssigneeId;
                view.State = Map(e.State);
            },
            issueRejected
        );
    }

    /// <summary>
    /// ResolvedAt is stamped when the issue enters review, not later when the review ends.
    /// </summary>
    public void When(IssueMovedToReviewV2 issueMovedToReview)
    {
        _writer.Update(
            By.ViewId(issueMovedToReview.IssueId),
            (view, e) =>
            {
                view.State = IssueState.InReview;
                view.ResolvedAt = e.OccuredAt;
            },
            issueMovedToReview
        );
    }

    /// <summary>
    /// Resolution always sets Resolved and ResolvedAt. The due date is cleared only when the
    /// event's RemoveDueDate flag is set.
    /// </summary>
    public void When(IssueResolvedV4 issueResolved)
    {
        var issueId = issueResolved.IssueId;

        _writer.Update(
            By.ViewId(issueId),
            (view, e) =>
            {
                view.State = IssueState.Resolved;
                view.ResolvedAt = e.ResolvedAt;

                if (e.RemoveDueDate)
                {
                    view.DueDate = null;
                }
            },
            issueResolved
        );
    }

    /// <summary>
    /// The state after reopening is whatever TargetState the event carries.
    /// </summary>
    public void When(IssueReopenedV1 issueReopened)
    {
        _writer.Update(
            By.ViewId(issueReopened.IssueId),
            (view, e) => view.State = Map(e.TargetState),
            issueReopened
        );
    }

    /// <summary>
    /// As with reopening, the declined review's TargetState is mapped and applied as is.
    /// </summary>
    public void When(IssueReviewDeclinedV1 reviewDeclined)
    {
        _writer.Update(
            By.ViewId(reviewDeclined.IssueId),
            (view, e) => view.State = Map(e.TargetState),
            reviewDeclined
        );
    }

    /// <summary>
    /// A withdrawn review likewise takes the event's TargetState.
    /// </summary>
    public void When(IssueReviewWithdrawnV1 reviewWithdrawn)
    {
        _writer.Update(
            By.ViewId(reviewWithdrawn.IssueId),
            (view, e) => view.State = Map(e.TargetState),
            reviewWithdrawn
        );
    }

    /// <summary>
    /// Writes through SetSingle with an external change source instead of the event, and sets Id
    /// explicitly next to the cycle fields.
    /// </summary>
    public void When(IssueCycleSetV2 cycleSet)
    {
        _writer.SetSingle(
            By.ViewId(cycleSet.IssueId),
            view =>
            {
                view.Id = cycleSet.IssueId.Value;
                view.CycleId = cycleSet.CycleId.Value;
                view.DueDate = cycleSet.DueDate;

                // A null NewState means the cycle does not change the state, so the current one is
                // kept.
                if (cycleSet.NewState != null)
                {
                    var newState = Map(cycleSet.NewState.Value);

                    view.State = newState;
                }

                // Merges reminders by user id. Entries for users not in the next occurrence are
                // kept, and entries for the same user are overwritten.
                foreach (var reminder in cycleSet.NextOccurence.Reminders)
                {
                    view.Reminders[reminder.Key.Value] = reminder.Value;
                }
            },
            _changeSourceFactory.CreateExternalChangeSource()
        );
    }

    /// <summary>
    /// Removing the cycle always clears CycleId and applies the event's NewState.
    /// </summary>
    public void When(IssueCycleRemovedV3 cycleRemoved)
    {
        _writer.Update(
            By.ViewId(cycleRemoved.IssueId),
            (view, e) =>
            {
                view.CycleId = null;

                var state = Map(e.NewState);

                if (state == IssueState.Resolved && view.State != state)
                {
                    view.ResolvedAt = e.OccuredAt;
                }

                view.State = state;
            },
            cycleRemoved
        );
    }

    public void When(IssueRepeatedV3 issueRepeated)
    {
        var issueId = issueRepeated.IssueId;

        _writer.Update(
            By.ViewId(issueId),
            (view, e) =>
            {
                // A repeat for a different cycle, or for a view with no cycle, where null differs
                // from any value, is ignored. A repeat from a cycle that has since been replaced
                // therefore changes nothing.
                if (view.CycleId != e.CycleId.Value)
                    return;

                view.State = Map(e.TargetState);
                view.DueDate = e.DueDate;
            },
            issueRepeated
        );
    }

    /// <summary>
    /// Activation clears both delay fields for any user, then applies the event's state.
    /// </summary>
    public void When(IssueMarkedAsActiveV4 issueMarkedAsActive)
    {
        _writer.Update(
            By.ViewId(issueMarkedAsActive.IssueId),
            (view, e) =>
            {
                view.InfiniteDelay = false;
                view.DelayDate = null;
                view.State = Map(e.State);
            },
            issueMarkedAsActive
        );
    }

    public void When(IssueActivatedAfterDelayV1 issueActivatedAfterDelay)
    {
        // Unlike IssueMarkedAsActiveV4, activation after a delay is applied only when the
        // profile's user is the event's EditorId.
        if (_userProfile.UserId != issueActivatedAfterDelay.EditorId)
            return;

        _writer.Update(
            By.ViewId(issueActivatedAfterDelay.IssueId),
            (view, e) =>
            {
                view.InfiniteDelay = false;
                view.DelayDate = null;
                view.State = Map(e.State);
            },
            issueActivatedAfterDelay
        );
    }

    /// <summary>
    /// The indexer adds or replaces the reminder for that user, so setting it again keeps one entry
    /// per user.
    /// </summary>
    public void When(IssueReminderSetV1 reminderSet)
    {
        _writer.Update(
            By.ViewId(reminderSet.IssueId),
            (view, e) => view.Reminders[e.UserId.Value] = e.RemindAt,
            reminderSet
        );
    }

    /// <summary>
    /// Version 2 of the event is applied exactly like version 1.
    /// </summary>
    public void When(IssueReminderSetV2 reminderSet)
    {
        _writer.Update(
            By.ViewId(reminderSet.IssueId),
            (view, e) => view.Reminders[e.UserId.Value] = e.RemindAt,
            reminderSet
        );
    }

    public void When(IssueReminderRemovedV1 reminderRemoved)
    {
        _writer.Update(
            By.ViewId(reminderRemoved.IssueId),
            (view, e) =>
            {
                // Removing a reminder the user does not have is a no-op.
                if (view.Reminders.ContainsKey(e.UserId.Value))
                {
                    view.Reminders.Remove(e.UserId.Value);
                }
            },
            reminderRemoved
        );
    }

    /// <summary>
    /// Cycle reminders share the same per-user dictionary as issue reminders, so one can replace
    /// the other for the same user.
    /// </summary>
    public void When(CycleReminderSetV1 reminderSet)
    {
        _writer.Update(
            By.ViewId(reminderSet.IssueId),
            (view, e) => view.Reminders[e.UserId.Value] = e.ReminderDate,
            reminderSet
        );
    }

    /// <summary>
    /// Same guarded removal as IssueReminderRemovedV1, keyed by user id.
    /// </summary>
    public void When(CycleReminderRemovedV1 reminderRemoved)
    {
        _writer.Update(
            By.ViewId(reminderRemoved.IssueId),
            (view, e) =>
            {
                if (view.Reminders.ContainsKey(e.UserId.Value))
                {
                    view.Reminders.Remove(e.UserId.Value);
                }
            },
            reminderRemoved
        );
    }

    /// <summary>
    /// A soft delete: the view is kept and only flagged. Delegation, reassignment and assignee
    /// acceptance can clear the flag again.
    /// </summary>
    public void When(IssueDeletedV1 issueDeleted)
    {
        _writer.Update(
            By.ViewId(issueDeleted.IssueId),
            (view, e) => view.IsDeleted = true,
            issueDeleted
        );
    }

    public void When(ChecklistItemCreatedV1 checklistItemCreated)
    {
        _writer.Update(
            By.ViewId(checklistItemCreated.IssueId),
            (view, e) =>
            {
                // Skips the add when an item with this id already exists, so handling the same
                // creation twice does not duplicate it.
                if (
                    view.ChecklistItems.Any(i =>
                        i.Id == checklistItemCreated.Id.Value
                    )
                )
                    return;

                view.ChecklistItems.Add(
                    new IssueDetailsView.ChecklistItem
                    {
                        Id = e.Id,
                        IsChecked = e.IsChecked,
                        SortOrder = e.SortOrder,
                        Title = e.Title,
                    }
                );
            },
            checklistItemCreated
        );
    }

    /// <summary>
    /// Undoing creation removes the item from the list entirely, while deletion only flags it.
    /// </summary>
    public void Revert(ChecklistItemCreatedV1 checklistItemCreated)
    {
        _writer.Update(
            By.ViewId(checklistItemCreated.IssueId),
            (view, e) =>
            {
                var item = view.ChecklistItems.FirstOrDefault(i =>
                    i.Id == e.Id.Value
                );
                if (item is not null)
                    view.ChecklistItems.Remove(item);
            },
            checklistItemCreated
        );
    }

    /// <summary>
    /// Checklist item handlers below leave the view unchanged when no item has the event's id.
    /// </summary>
    public void When(ChecklistItemCheckedV1 checklistItemChecked)
    {
        _writer.Update(
            By.ViewId(checklistItemChecked.IssueId),
            (view, e) =>
            {
                var item = view.ChecklistItems.FirstOrDefault(i =>
                    i.Id == e.Id.Value
                );
                if (item is not null)
                    item.IsChecked = e.IsChecked;
            },
            checklistItemChecked
        );
    }

    /// <summary>
    /// Only the matching item's SortOrder changes. The list order itself is not rearranged here.
    /// </summary>
    public void When(ChecklistItemSortOrderSetV1 sortOrderSet)
    {
        _writer.Update(
            By.ViewId(sortOrderSet.IssueId),
            (view, e) =>
            {
                var item = view.ChecklistItems.FirstOrDefault(i =>
                    i.Id == e.Id.Value
                );
                if (item is not null)
                    item.SortOrder = e.SortOrder;
            },
            sortOrderSet
        );
    }

    /// <summary>
    /// Replaces the matching item's title without applying the issue title length limit.
    /// </summary>
    public void When(ChecklistItemTitleChangedV1 checklistItemTitleChanged)
    {
        _writer.Update(
            By.ViewId(checklistItemTitleChanged.IssueId),
            (view, e) =>
            {
                var item = view.ChecklistItems.FirstOrDefault(i =>
                    i.Id == e.Id.Value
                );
                if (item is not null)
                    item.Title = e.Title;
            },
            checklistItemTitleChanged
        );
    }

    /// <summary>
    /// Copies the event's IsChecked flag just as the checked handler does, rather than forcing
    /// false.
    /// </summary>
    public void When(ChecklistItemUncheckedV1 checklistItemUnchecked)
    {
        _writer.Update(
            By.ViewId(checklistItemUnchecked.IssueId),
            (view, e) =>
            {
                var item = view.ChecklistItems.FirstOrDefault(i =>
                    i.Id == e.Id.Value
                );
                if (item is not null)
                    item.IsChecked = e.IsChecked;
            },
            checklistItemUnchecked
        );
    }

    /// <summary>
    /// A soft delete of one checklist item: the item stays in the list with the event's IsDeleted
    /// value.
    /// </summary>
    public void When(ChecklistItemDeletedV1 checklistItemDeleted)
    {
        _writer.Update(
            By.ViewId(checklistItemDeleted.IssueId),
            (view, e) =>
            {
                var item = view.ChecklistItems.FirstOrDefault(i =>
                    i.Id == e.Id.Value
                );
                if (item is not null)
                    item.IsDeleted = e.IsDeleted;
            },
            checklistItemDeleted
        );
    }

    /// <summary>
    /// Writes the inverse of the event's flag. For example, an event with IsDeleted true is
    /// reverted by setting the item's flag to false.
    /// </summary>
    public void Revert(ChecklistItemDeletedV1 checklistItemDeleted)
    {
        _writer.Update(
            By.ViewId(checklistItemDeleted.IssueId),
            (view, e) =>
            {
                var item = view.ChecklistItems.FirstOrDefault(i =>
                    i.Id == e.Id.Value
                );
                if (item is not null)
                    item.IsDeleted = !e.IsDeleted;
            },
            checklistItemDeleted
        );
    }

    /// <summary>
    /// Uses the single-argument Update overload with an external change source, reading values from
    /// the captured event.
    /// </summary>
    public void When(IssueReassignedV1 issueReassigned)
    {
        _writer.Update(
            By.ViewId(issueReassigned.IssueId),
            view =>
            {
                view.AssigneeId = issueReassigned.TargetAssigneeId.Value;
                view.State = Map(issueReassigned.State);

                // As with delegation, a soft-deleted view is restored only for a collaborator,
                // judged by IsIssueCollaborator.
                if (view.IsIssueCollaborator(_userProfile.UserId))
                {
                    view.IsDeleted = false;
                }
            },
            _changeSourceFactory.CreateExternalChangeSource()
        );
    }

    /// <summary>
    /// Records which workgroup the issue belongs to.
    /// </summary>
    public void When(WorkgroupAttachedToIssueV1 workgroupAttachedToIssue)
    {
        _writer.Update(
            By.ViewId(workgroupAttachedToIssue.IssueId),
            (view, e) => view.WorkgroupId = e.WorkgroupId,
            workgroupAttachedToIssue
        );
    }

    public void When(WorkgroupDetachedFromIssueV1 workgroupDetachedFromIssue)
    {
        _writer.Update(
            By.ViewId(workgroupDetachedFromIssue.IssueId),
            (view, e) =>
            {
                view.WorkgroupId = null;
                // If the assignee is the Unknown user id value, it falls back to the requester
                // once the workgroup is detached. Any real assignee is kept.
                if (view.AssigneeId == Id<User>.Unknown.Value)
                {
                    view.AssigneeId = view.RequesterId;
                }
            },
            workgroupDetachedFromIssue
        );
    }

    /// <summary>
    /// Each lifecycle-stage handler below writes the Id and the mapped stage through SetSingle and
    /// touches no other field.
    /// </summary>
    public void When(IssueMovedToSoonStageV2 issueMovedToSoon)
    {
        _writer.SetSingle(
            By.ViewId(issueMovedToSoon.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
            },
            issueMovedToSoon
        );
    }

    /// <summary>
    /// Same stage write as the other stage handlers, with the stage taken from the event.
    /// </summary>
    public void When(IssueMovedToTomorrowStageV2 issueMovedToTomorrow)
    {
        _writer.SetSingle(
            By.ViewId(issueMovedToTomorrow.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
            },
            issueMovedToTomorrow
        );
    }

    /// <summary>
    /// Same stage write, for the today stage.
    /// </summary>
    public void When(IssueMovedToTodayStageV2 issueMovedToToday)
    {
        _writer.SetSingle(
            By.ViewId(issueMovedToToday.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
            },
            issueMovedToToday
        );
    }

    /// <summary>
    /// Same stage write, for the anytime stage.
    /// </summary>
    public void When(IssueMovedToAnytimeStageV2 issueMovedToAnytime)
    {
        _writer.SetSingle(
            By.ViewId(issueMovedToAnytime.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
            },
            issueMovedToAnytime
        );
    }

    /// <summary>
    /// Generic stage change, with the stage taken from the event.
    /// </summary>
    public void When(IssueLifecycleStageChangedV2 issueLifecycleStageChanged)
    {
        _writer.SetSingle(
            By.ViewId(issueLifecycleStageChanged.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
            },
            issueLifecycleStageChanged
        );
    }

    /// <summary>
    /// Archiving the lifecycle is stored as just another stage value.
    /// </summary>
    public void When(IssueLifecycleArchivedV2 lifecycleArchived)
    {
        _writer.SetSingle(
            By.ViewId(lifecycleArchived.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId.Value;
                view.LifecycleStage = Map(e.Stage);
            },
            lifecycleArchived
        );
    }

    /// <summary>
    /// Records the helper and sets the requester to the event's EditorId.
    /// </summary>
    public void When(IssueHelpRequestedV2 helpRequested)
    {
        _writer.SetSingle(
            By.ViewId(helpRequested.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId;
                view.HelpRequested = true;
                view.HelperUserId = e.HelperUserId;
                view.HelpRequesterUserId = e.EditorId;
            },
            helpRequested
        );
    }

    /// <summary>
    /// Only the flag is cleared. HelperUserId and HelpRequesterUserId keep their last values.
    /// </summary>
    public void When(IssueHelpRequestCancelledV3 helpRequestCancelled)
    {
        _writer.SetSingle(
            By.ViewId(helpRequestCancelled.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId;
                view.HelpRequested = false;
            },
            helpRequestCancelled
        );
    }

    /// <summary>
    /// Providing help clears the flag the same way, leaving the helper ids as they were.
    /// </summary>
    public void When(IssueHelpProvidedV2 helpProvided)
    {
        _writer.SetSingle(
            By.ViewId(helpProvided.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId;
                view.HelpRequested = false;
            },
            helpProvided
        );
    }

    /// <summary>
    /// A reset also clears only the flag.
    /// </summary>
    public void When(IssueHelpRequestsResetV1 helpRequestsReset)
    {
        _writer.SetSingle(
            By.ViewId(helpRequestsReset.IssueId),
            (view, e) =>
            {
                view.Id = e.IssueId;
                view.HelpRequested = false;
            },
            helpRequestsReset
        );
    }

    /// <summary>
    /// Set back to false by TitleChangedV1 and by creation.
    /// </summary>
    public void When(TitleCorrectionAvailableV1 titleCorrectionAvailable)
    {
        _writer.Update(
            By.ViewId(titleCorrectionAvailable.IssueId),
            (view, e) => view.TitleCorrectionAvailable = true,
            titleCorrectionAvailable
        );
    }

    /// <summary>
    /// A direct enum cast with no check of its own: it depends on both IssueState enums using the
    /// same numeric values. A member added to one enum only would map to a wrong or undefined value
    /// without an error.
    /// </summary>
    private static IssueState Map(Domain.Issues.IssueState domainState)
    {
        return (IssueState)domainState;
    }

    private static IssueLifecycleStage Map(Domain.IssueLifecycles.IssueLifecycleStage domainStage)
    {
        // The same numeric cast as the state Map, applied to lifecycle stages.
        return (IssueLifecycleStage)domainStage;
    }

    /// <summary>
    /// Used only by the archive handler. It copies every field, including IsDeleted, so
    /// soft-deleted items survive archival.
    /// </summary>
    private static IssueDetailsView.ChecklistItem Map(ArchivedIssueChecklistItemV1 item)
    {
        return new IssueDetailsView.ChecklistItem
        {
            Id = item.Id,
            Title = item.Title,
            IsChecked = item.IsChecked,
            IsDeleted = item.IsDeleted,
            SortOrder = item.SortOrder,
        };
    }
}
