/*
 * Projects issue activity events into one user's materialized feed views, one view per activity
 * stream, each holding an ordered list of read-model activity entries. Apply feeds each event to a
 * change source builder and then hands it to the base class, which routes it to the matching When
 * handler. The handlers create a stream view, append private or shared entries, edit or remove
 * comment entries in place, record when the feed was last seen, or replace the whole list with one
 * rebuilt from an archive. Build methods turn domain activity records into read-model entries, and
 * the comment edit and removal helpers take a plain list so the live view and the archive rebuild
 * share them. All view changes go through the writer, with a specification that picks the view by
 * stream id or by issue id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Text;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueActivities.Activities;
using TaskManager.Domain.IssueActivities.Events;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TextContent = TaskManager.Domain.Issues.Comments.TextContent;
using RecordingContent = TaskManager.Domain.Issues.Comments.RecordingContent;
using TranscriptionContent = TaskManager.Domain.Issues.Comments.TranscriptionContent;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Views;
using IssueActivity =
    TaskManager.ReadModel.Issues.Models.Activities.IssueActivity;
using CommentAddedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.CommentAddedActivity;
using DescriptionChangedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.DescriptionChangedActivity;
using TitleChangedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.TitleChangedActivity;
using AttachmentData =
    TaskManager.ReadModel.Issues.Models.Activities.AttachmentData;
using IssueAssigneeInvitationCancelledActivity =
    TaskManager.ReadModel.Issues.Models.Activities.IssueAssigneeInvitationCancelledActivity;
using IssueCycleRemovedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.IssueCycleRemovedActivity;
using VotingAttachmentAddedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.AttachmentAddedActivity;
using VotingAttachmentRemovedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.AttachmentRemovedActivity;
using VotingDueDateSetActivity =
    TaskManager.ReadModel.Issues.Models.Activities.DueDateSetActivity;
using VotingHelpRequestedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.HelpRequestedActivity;
using VotingIssueCreatedActivity =
    TaskManager.ReadModel.Issues.Models.Activities.IssueCreatedActivity;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    using ReadModel = TaskManager.ReadModel;

    /// <summary>
    /// Keeps one user's issue activity feed views. Private items are filtered to this observer's
    /// user, and shared items go to every user.
    /// </summary>
    public class IssueActivityStreamObserver : UserDomainEventsObserver<IssueActivityStreamObserver>
    {
        /// <summary>
        /// Selects a single feed view by its stream id.
        /// </summary>
        private class ActivityStreamById : IViewByIdSpecification<IssueActivityStreamView>
        {
            /// <summary>
            /// The stream id from which both the query expression and the view key are derived, so
            /// the two cannot point at different views.
            /// </summary>
            private readonly Id<IssueActivityStream> _activityStreamId;
            public ActivityStreamById(Id<IssueActivityStream> activityStreamId)
            {
                _activityStreamId = activityStreamId;
            }
            
            /// <summary>
            /// A view matches only if its ViewId holds this stream's raw value. The create,
            /// last-seen and archive handlers all write ViewId from the same stream id, which keeps
            /// this expression able to find the views they produce.
            /// </summary>
            public Expression<Func<IssueActivityStreamView, bool>> Expression => 
                view => view.ViewId == _activityStreamId.Value;

            /// <summary>
            /// Gives the writer a key built from the same stream id that the expression compares
            /// against, so lookup by key and lookup by expression agree.
            /// </summary>
            public ViewId ViewId => ViewId.FromEntityId(_activityStreamId);
        }
        
        /// <summary>
        /// Selects feeds for an issue that were stored in the old format, marked by LastSeenAt
        /// being null.
        /// </summary>
        private class OldFormatActivityStreamByIssueId : IViewSpecification<IssueActivityStreamView>
        {
            /// <summary>
            /// The issue whose old-format feeds are to be found. It is compared with view.IssueId,
            /// not with the view's own id, so it can match several views at once.
            /// </summary>
            private readonly Id<Issue> _issueId;
            public OldFormatActivityStreamByIssueId(Id<Issue> issueId)
            {
                _issueId = issueId;
            }

            /// <summary>
            /// Expression is the form the store can translate into a query. Filter is the compiled
            /// delegate for in-memory views. Both must test the same conditions, or the store and
            /// memory paths would select different views.
            /// </summary>
            public Expression<Func<IssueActivityStreamView, bool>> Expression =>
                view => view.IssueId == _issueId.Value && view.LastSeenAt == null;

            /// <summary>
            /// Once a view has any LastSeenAt value it no longer matches this filter. A feed that
            /// has been marked as seen at least once is therefore never picked up here.
            /// </summary>
            public Func<IssueActivityStreamView, bool> Filter =>
                view => view.IssueId == _issueId.Value && view.LastSeenAt == null;
        }
        
        /// <summary>
        /// The limit used when shortening old and new titles in title-changed entries.
        /// </summary>
        private const int IssueTitleMaxLength = 250;
        /// <summary>
        /// Only UserId is read from the profile. It decides which private items this observer
        /// keeps, both when they are appended live and when a feed is rebuilt from an archive.
        /// </summary>
        private readonly UserProfile _userProfile;
        /// <summary>
        /// Every change to a feed view goes through this writer. Each call takes a specification
        /// choosing the view, a lambda that changes it, and the event that caused the change.
        /// </summary>
        private readonly MaterializedViewProjectionWriter<IssueActivityStreamView> _writer;
        /// <summary>
        /// Used only when building title-changed entries, to cut both titles to
        /// IssueTitleMaxLength.
        /// </summary>
        private readonly IShortenString _shortener;
        /// <summary>
        /// Built once in the constructor and fed in Apply, so it builds up the events this observer
        /// instance has seen.
        /// </summary>
        private readonly IBuildEventBasedChangeSource _changeSourceBuilder;
        /// <summary>
        /// Used only by BuildAttachmentAdded to build the thumbnail URL stored on attachment
        /// entries.
        /// </summary>
        private readonly ICreateAttachmentThumbnailUrl _attachmentThumbnailsUrlGenerator;
        /// <summary>
        /// Used only by BuildCommentCreated, to build a URL for each recording content of a new
        /// comment.
        /// </summary>
        private readonly ICreateIssueRecordingUrl _issueRecordingUrlGenerator;
        /// <summary>
        /// The same user profile goes both to the base class and to _userProfile. The base class
        /// gets it through its constructor, and the handlers here read its UserId for recipient
        /// checks.
        /// </summary>
        public IssueActivityStreamObserver(UserProfile userProfile, MaterializedViewProjectionWriter<IssueActivityStreamView> writer, 
            ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator, IShortenString shortener,
            ICreateMaterializedViewChangeSource changeSourceFactory, ICreateIssueRecordingUrl issueRecordingUrlGenerator) 
            : base(userProfile)
        {
            _userProfile = userProfile;
            _writer = writer;
            _attachmentThumbnailsUrlGenerator = attachmentThumbnailsUrlGenerator;
            _shortener = shortener;
             _issueRecordingUrlGenerator = issueRecordingUrlGenerator;
            // The builder is made from the factory here rather than passed in, so each observer
            // has its own builder for the events it receives.
            _changeSourceBuilder = changeSourceFactory.CreateEventBasedChangeSourceBuilder();
        }

        /// <summary>
        /// The builder is fed even for events that no When method here handles, because Append runs
        /// before dispatch and does not depend on the event type.
        /// </summary>
        public override void Apply(IEvent @event, EventOrigin origin)
        {
            // Every event goes to the change source builder before base dispatch calls the
            // matching When method. The writer calls inside When can then use a change source that
            // already includes this event.
            _changeSourceBuilder.Append(@event);
            base.Apply(@event, origin);
        }

        /// <summary>
        /// Handles the creation of a new-format stream for an issue: it clears older feeds for that
        /// issue and then writes an empty feed under the new stream id.
        /// </summary>
        public void When(IssueActivityStreamCreatedV1 activityStreamCreated)
        {
            // Before the new-format stream is created, this removes the old-format views for the
            // same issue, meaning those with no LastSeenAt. Otherwise a user could end up with two
            // feeds for one issue.
            _writer.Remove(new OldFormatActivityStreamByIssueId(activityStreamCreated.IssueId), activityStreamCreated);
            // Initialize writes a fresh view under the new stream id. Later appends for this
            // stream find it through the same ActivityStreamById key.
            _writer.Initialize<IssueActivityStreamCreatedV1>(new ActivityStreamById(activityStreamCreated.Id), (view, e) =>
            {
                view.IssueId = e.IssueId.Value;
                view.ViewId = e.Id.Value;
                // The list starts empty instead of null, so the append handlers can call Items.Add
                // without checking first.
                view.Items = new List<IssueActivity>();
            }, activityStreamCreated);
        }

        /// <summary>
        /// Appends a private notice to the given stream, but only in the feed of the user it is
        /// meant for.
        /// </summary>
        public void When(PrivateActivityAppendedV1 activityAppended)
        {
            // Every user's observer sees this event, and only the recipient's observer writes it.
            // Other users' feeds never get the private notice.
            if (activityAppended.RecipientUserId != _userProfile.UserId)
            {
                return;
            }
            // The stream is found by StreamId, and the event is passed on so the lambda reads its
            // fields through e.
            _writer.Update<PrivateActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId), (view, e) =>
            {
                // Set by exactly one switch branch below before it is stamped and added.
                IssueActivity activity = null;
                // Ping notices are handled before BuildActivity because that method has no cases
                // for them.
                switch ((ActivityType)e.Activity.ActivityType)
                {
                    case ActivityType.PingedByYou:
                        activity = BuildPingedByYou(e.Activity as PingedByYouActivity);
                        break;
                    case ActivityType.YouHaveBeenPinged:
                        activity = BuildYouHaveBeenPinged(e.Activity as YouHaveBeenPingedActivity);
                        break;
                    default:
                        // All other private kinds go through the shared type-pattern mapping in
                        // BuildActivity.
                        activity = BuildActivity(e.Activity);
                        break;
                }
                // Id and Time come from the append event, not from the builders, so every entry is
                // stamped the same way.
                activity.Id = e.ActivityId.Value;
                activity.Time = e.OccuredAt;
                // Entries are added at the end, so Items stays in the order the append events
                // arrive.
                view.Items.Add(activity);
            }, activityAppended);
        }

        /// <summary>
        /// Shared items have no recipient check, so each user's observer writes them into the
        /// stream named by StreamId.
        /// </summary>
        public void When(SharedActivityAppendedV1 activityAppended)
        {
            // Comment changes edit or remove an existing entry instead of appending one. Comment,
            // attachment and title entries need instance services for URLs or shortening, which
            // the static BuildActivity cannot use.
            switch ((ActivityType)activityAppended.Activity.ActivityType)
            {
                case ActivityType.CommentTextChanged:
                    HandleCommentTextChanged(activityAppended);                    
                    break;
                case ActivityType.CommentTranscriptionChanged:
                    HandleCommentTranscriptionChanged(activityAppended);                    
                    break;
                case ActivityType.CommentRemoved:
                    HandleCommentRemoved (activityAppended);
                    break;
                case ActivityType.CommentCreated:
                    // Same append pattern as the default branch, with the comment built by the
                    // instance method so recording URLs can be made.
                    _writer.Update<SharedActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId), (view, e) =>
                    {
                        var activity = BuildCommentCreated(activityAppended.Activity as CommentCreatedActivity);
                        activity.Id = e.ActivityId.Value;
                        activity.Time = e.OccuredAt;
                        view.Items.Add(activity);
                    }, activityAppended);
                    break;
                case ActivityType.AttachmentAdded:
                    // The issue id comes from the append event and is needed for the thumbnail
                    // URL.
                    _writer.Update<SharedActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId), (view, e) =>
                    {
                        var activity = BuildAttachmentAdded(activityAppended.IssueId, activityAppended.Activity as AttachmentAddedActivity);
                        activity.Id = e.ActivityId.Value;
                        activity.Time = e.OccuredAt;
                        view.Items.Add(activity);
                    }, activityAppended);
                    break;
                case ActivityType.IssueTitleChanged:
                    // Title entries use the instance shortener, so they are built here rather than
                    // in the static BuildActivity.
                    _writer.Update<SharedActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId), (view, e) =>
                    {
                        var titleChangedActivity = e.Activity as IssueTitleChangedActivity;
                        var activity = BuildTitleChanged(titleChangedActivity);
                        activity.Id = e.ActivityId.Value;
                        activity.Time = e.OccuredAt;
                        view.Items.Add(activity);
                    }, activityAppended);
                    break;
                default:
                    // All other shared kinds use the static BuildActivity mapping, then get the
                    // append event's id and time.
                    _writer.Update<SharedActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId), (view, e) =>
                    {
                        var activity = BuildActivity(e.Activity);
                        activity.Id = e.ActivityId.Value;
                        activity.Time = e.OccuredAt;
                        view.Items.Add(activity);
                    }, activityAppended);
                    break;
            }
        }

        /// <summary>
        /// Records when the user last viewed this feed. Once LastSeenAt is set, the view no longer
        /// matches OldFormatActivityStreamByIssueId, so a later stream creation for the same issue
        /// will not remove it.
        /// </summary>
        public void When(IssueActivityStreamLastSeenAtSetV1 issueActivityStreamLastSeenIssueActivityStreamChanged)
        {
            // SetSingle only sets the stream id and last-seen time. Items and IssueId are not
            // touched here.
            _writer.SetSingle<IssueActivityStreamLastSeenAtSetV1>(
                new ActivityStreamById(issueActivityStreamLastSeenIssueActivityStreamChanged.ActivityStreamId), 
                (view, e) =>
                {
                    // ViewId is written along with LastSeenAt, so the view carries the raw stream
                    // id that ActivityStreamById compares against.
                    view.ViewId = e.ActivityStreamId.Value;
                    view.LastSeenAt = e.SeenAt;
                }, issueActivityStreamLastSeenIssueActivityStreamChanged);
        }

        /// <summary>
        /// Rebuilds a feed from an archive event that carries the full ordered list of stream
        /// items, keeping shared items and this user's private items.
        /// </summary>
        public void When(ActivityStreamArchivedV1 activityStreamArchived)
        {
            // Initialize replaces the whole view with a feed rebuilt from the archived events, so
            // items appended earlier by the other handlers are not merged in. Items are replayed
            // in archive order because later edits and removals look up comments built from
            // earlier items.
            this._writer.Initialize<ActivityStreamArchivedV1>(new ActivityStreamById(activityStreamArchived.StreamId),
                (view, e) =>
                {
                    // The archive count is only an upper bound. Items for other users and comment
                    // edits or removals add nothing, so the final list can be shorter.
                    var items = new List<IssueActivity>(e.Activities.Count);
                    // Held once outside the loop because each attachment entry needs it for its
                    // thumbnail URL.
                    Id<Issue> issueId = e.IssueId;

                    // Each archived item is filtered by recipient, then mapped or applied to the
                    // list built so far, in the archive's order.
                    foreach (ActivityStreamItem activityStreamItem in e.Activities)
                    {
                        IssueActivity activity = null;
                        // A null RecipientUserId marks a shared item that every user keeps. A set
                        // recipient keeps the item only in that user's own rebuilt feed, which
                        // matches the check in the private-append handler.
                        if (activityStreamItem.RecipientUserId != null)
                        {
                            // For example, an item addressed to user A is kept in A's rebuilt feed
                            // and skipped in user B's.
                            if (activityStreamItem.RecipientUserId.Value != _userProfile.UserId)
                            {
                                continue;
                            }
                        }

                        switch ((ActivityType)activityStreamItem.Activity.ActivityType)
                        {
                            case ActivityType.PingedByYou:
                                // Ping notices are mapped the same way as in the private-append
                                // handler.
                                activity = BuildPingedByYou(activityStreamItem.Activity as PingedByYouActivity);
                                break;
                            case ActivityType.YouHaveBeenPinged:
                                activity = BuildYouHaveBeenPinged(activityStreamItem.Activity as YouHaveBeenPingedActivity);
                                break;
                            case ActivityType.CommentTextChanged:
                                // Comment edits change entries already in the local list, not the
                                // view, so they only reach comments rebuilt earlier in this same
                                // loop. They add nothing themselves, so activity stays null and
                                // the check below skips them.
                                ChangeCommentText(items, activityStreamItem.Activity as CommentTextChangedActivity, activityStreamItem.Time);
                                break;
                            case ActivityType.CommentTranscriptionChanged:
                                // Like a text edit, this changes a comment already in the local
                                // list and adds no entry of its own.
                                ChangeCommentTranscription(items, activityStreamItem.Activity as CommentTranscriptionChangedActivity);                    
                                break;
                            case ActivityType.CommentRemoved:
                                // Removal works on the local list. A comment removed before it
                                // appears in the archive order is simply not found and nothing
                                // happens.
                                RemoveComment (items, activityStreamItem.Activity as CommentRemovedActivity);
                                break;
                            case ActivityType.CommentCreated:
                                // Comment, attachment and title entries use the same instance
                                // builders as the shared-append handler, so live and rebuilt
                                // entries have the same shape.
                                activity = BuildCommentCreated(activityStreamItem.Activity as CommentCreatedActivity);
                                break;
                            case ActivityType.AttachmentAdded:
                                activity = BuildAttachmentAdded(issueId, activityStreamItem.Activity as AttachmentAddedActivity);
                                break;
                            case ActivityType.IssueTitleChanged:
                                IssueTitleChangedActivity titleChangedActivity = activityStreamItem.Activity as IssueTitleChangedActivity;
                                activity = BuildTitleChanged(titleChangedActivity);
                                break;
                            default:
                                // Everything else goes through BuildActivity, which returns null
                                // for kinds it does not list.
                                activity = BuildActivity(activityStreamItem.Activity);
                                break;
                        }

                        // BuildActivity returns null for activity kinds it has no case for, and
                        // the comment-edit cases never set activity. Both are dropped here instead
                        // of being added as empty entries.
                        if (activity != null)
                        {
                            // Time comes from the archived item and Id from the activity's own Id.
                            // The live handlers take both from the append event instead.
                            activity.Time = activityStreamItem.Time;
                            activity.Id = activityStreamItem.Activity.Id.Value;
                            items.Add(activity);
                        }
                    }

                    // Initialize replaces the whole view, so the stream id and issue id are
                    // written again here along with the rebuilt list.
                    view.ViewId = e.ActivityStreamId.Value;
                    view.IssueId = e.IssueId.Value;
                    view.Items = items;
                }, activityStreamArchived);
        }

        /// <summary>
        /// Maps a domain activity to its read-model entry using type patterns and returns the new
        /// entry. The private and shared handlers and the archive rebuild all fall back to it for
        /// the kinds they do not build themselves.
        /// </summary>
        private static IssueActivity BuildActivity(IIssueActivity activityData)
        {
            // Order matters for type patterns: the first matching case wins. Ping kinds and
            // comment, attachment and title kinds are handled before this is called. Any kind not
            // listed here produces null.
            switch (activityData)
            {
                // These three kinds carry no data that is copied, so a discard pattern is enough
                // and the builders take no argument.
                case IssueActivatedAfterDelayActivity _:
                    return BuildIssueActivatedAfterDelay();
                case ReminderActivatedActivity _:
                    return BuildReminderActivated();
                case MailReceivedActivity _:
                    return BuildMailReceived();
                // Each case from here on passes the matched record to a builder that copies its
                // user ids and any other fields into the entry.
                case IssueCreatedActivity issueCreatedActivity:
                    return BuildIssueCreated(issueCreatedActivity);
                case IssueDescriptionChangedActivity descriptionActivity:
                    return HandleDescriptionChanged(descriptionActivity);
                case DueDateSetActivity dueDateSetActivity:
                    return BuildDueDateSet(dueDateSetActivity);
                case DueDateRemovedActivity dueDateRemovedActivity:
                    return BuildDueDateRemoved(dueDateRemovedActivity);
                case HelpRequestedActivity helpRequestedActivity:
                    return BuildHelpRequested(helpRequestedActivity);
                case HelpRequestCancelledActivity helpRequestCancelledActivity:
                    return BuildHelpRequestCancelled(helpRequestCancelledActivity);
                case HelpProvidedActivity helpProvided:
                    return BuildHelpProvided(helpProvided);
                case IssueDelegatedActivity issueDelegatedActivity:
                    return BuildIssueDelegated(issueDelegatedActivity);
                case IssueDelegationCancelledActivity issueDelegationCancelledActivity:
                    return BuildIssueDelegationCancelled(issueDelegationCancelledActivity);
                case IssueDelegationRevertedActivity issueDelegationRevertedActivity:
                    return BuildIssueDelegationReverted(issueDelegationRevertedActivity);
                case AssigneeInvitationCancelledActivity issueDelegationCancelledActivity:
                    return BuildAssigneeInvitationCancelled(issueDelegationCancelledActivity);
                case AcceptedByAssigneeActivity acceptedByAssigneeActivity:
                    return BuildAcceptedByAssignee(acceptedByAssigneeActivity);
                case RejectedByAssigneeActivity rejectedByAssigneeActivity:
                    return BuildRejectedByAssignee(rejectedByAssigneeActivity);
                case IssueMovedToReviewActivity issueMovedToReviewActivity:
                    return BuildIssueMovedToReview(issueMovedToReviewActivity);
                case IssueResolvedActivity issueResolvedActivity:
                    return BuildIssueResolved(issueResolvedActivity);
                case IssueReopenedActivity issueReopenedActivity:
                    return BuildIssueReopened(issueReopenedActivity);
                case IssueReviewDeclinedActivity reviewDeclinedActivity:
                    return BuildIssueReviewDeclined(reviewDeclinedActivity);
                case IssueReviewWithdrawnActivity reviewWithdrawnActivity:
                    return BuildIssueReviewWithdrawn(reviewWithdrawnActivity);
                // The repeated-issue entry is created without any collaborator.
                case IssueRepeatedActivity _:
                    return BuildIssueRepeated();
                case AttachmentRemovedActivity attachmentRemovedActivity:
                    return BuildAttachmentRemoved(attachmentRemovedActivity);
                case ChecklistItemCheckedActivity checklistItemCheckedActivity:
                    return BuildChecklistItemChecked(checklistItemCheckedActivity);
                case RequesterChangedActivity requesterChangedActivity:
                    return BuildRequesterChanged(requesterChangedActivity);
                case CycleRemovedActivity cycleRemovedActivity:
                    return BuildCycleRemoved(cycleRemovedActivity);
                case UserPingedPubliclyActivity userPingedPubliclyActivity:
                    return BuildUserPingedPublicly(userPingedPubliclyActivity);
                case RequesterInvitedActivity requesterInvitedActivity:
                    return BuildRequesterInvited(requesterInvitedActivity);
                case RequesterAcceptedActivity requesterAcceptedActivity:
                    return BuildRequesterAccepted(requesterAcceptedActivity);
                case RequesterRejectedActivity requesterRejectedActivity:
                    return BuildRequesterRejected(requesterRejectedActivity);
                case RequesterInvitationRevertedActivity requesterInvitationRevertedActivity:
                    return BuildRequesterInvitationReverted(requesterInvitationRevertedActivity);
                // A null result is dropped by the archive rebuild's null check.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the editor is recorded. The entry has no title or other issue data.
        /// </summary>
        private static IssueActivity BuildIssueCreated(IssueCreatedActivity issueCreatedActivity)
        {
            return new VotingIssueCreatedActivity
            {
                Collaborator = new CollaboratorData{ UserId = issueCreatedActivity.EditorUserId}
            };
        }

        /// <summary>
        /// Only the editor is recorded. The new description text is not copied into the entry.
        /// </summary>
        private static IssueActivity HandleDescriptionChanged(IssueDescriptionChangedActivity descriptionActivity)
        {
            return new DescriptionChangedActivity
            {
                Collaborator = new CollaboratorData{ UserId = descriptionActivity.EditorUserId}
            };
        }

        /// <summary>
        /// Instance method because it uses _shortener. Both the shared handler and the archive
        /// rebuild call it.
        /// </summary>
        private IssueActivity BuildTitleChanged(IssueTitleChangedActivity titleChangedActivity)
        {
            // Both titles are cut to IssueTitleMaxLength (250), so very long titles cannot make
            // the entry larger.
            string newTitle = _shortener.ShortenString(titleChangedActivity.NewTitle, IssueTitleMaxLength);
            string oldTitle = _shortener.ShortenString(titleChangedActivity.OldTitle, IssueTitleMaxLength);

            return new TitleChangedActivity
            {
                Title = newTitle,
                OldTitle = oldTitle,
                Collaborator = new CollaboratorData{ UserId = titleChangedActivity.EditorUserId}
            };
        }

        /// <summary>
        /// Carries both the new and the previous due date, so the entry can show what changed.
        /// </summary>
        private static IssueActivity BuildDueDateSet(DueDateSetActivity dueDateSetActivity)
        {
            return new VotingDueDateSetActivity { Collaborator = new CollaboratorData{ UserId = dueDateSetActivity.EditorUserId}, 
                DueDate = dueDateSetActivity.DueDate, OldDueDate = dueDateSetActivity.PreviousDueDate };
        }

        /// <summary>
        /// Only the editor is recorded. There is no due date left to show.
        /// </summary>
        private static IssueActivity BuildDueDateRemoved(DueDateRemovedActivity dueDateRemovedActivity)
        {
            return new ReadModel.Issues.Models.Activities.DueDateRemovedActivity { Collaborator = new CollaboratorData{ UserId = dueDateRemovedActivity.EditorUserId}};
        }

        /// <summary>
        /// Records three users: the editor as collaborator, plus the assignee and the requester
        /// involved in the help request.
        /// </summary>
        private static IssueActivity BuildHelpRequested(HelpRequestedActivity helpRequestedActivity)
        {
            return new VotingHelpRequestedActivity
            {
                Collaborator = new CollaboratorData{ UserId = helpRequestedActivity.EditorUserId}, 
                Assignee = new CollaboratorData{ UserId = helpRequestedActivity.AssigneeUserId},
                Requester = new CollaboratorData{ UserId = helpRequestedActivity.RequesterUserId},
            };
        }

        private static IssueActivity BuildHelpRequestCancelled(HelpRequestCancelledActivity helpRequestCancelledActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.HelpProvidedActivity
            {
                Collaborator = new CollaboratorData{ UserId = helpRequestCancelledActivity.EditorUserId},
                Assignee = new CollaboratorData{ UserId = helpRequestCancelledActivity.AssigneeUserId},
            };
        }

        /// <summary>
        /// Records the editor and the assignee. No requester is copied.
        /// </summary>
        private static IssueActivity BuildHelpProvided(HelpProvidedActivity helpProvided)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.HelpProvidedActivity
            {
                Collaborator = new CollaboratorData{ UserId = helpProvided.EditorUserId},
                Assignee = new CollaboratorData{ UserId = helpProvided.AssigneeUserId},
            };
        }

        /// <summary>
        /// Here the collaborator is the requester, not an editor.
        /// </summary>
        private static IssueActivity BuildIssueDelegated(IssueDelegatedActivity issueDelegatedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.IssueDelegatedActivity
            {
                Collaborator = new CollaboratorData{ UserId = issueDelegatedActivity.RequesterUserId},
                Assignee = new CollaboratorData{ UserId = issueDelegatedActivity.AssigneeUserId}
            };
        }

        private static IssueActivity BuildIssueDelegationCancelled(IssueDelegationCancelledActivity issueDelegationCancelledActivity)
        {
            return new ReadModel.Issues.Models.Activities.IssueDelegationRevertedActivity
            {
                Collaborator = new CollaboratorData{ UserId = issueDelegationCancelledActivity.EditorUserId},
                Assignee = new CollaboratorData{ UserId = issueDelegationCancelledActivity.AssigneeUserId}
            };
        }
        
        /// <summary>
        /// Records the editor as collaborator together with an assignee.
        /// </summary>
        private static IssueActivity BuildIssueDelegationReverted(IssueDelegationRevertedActivity issueDelegationRevertedActivity)
        {
            // The assignee shown is the pending assignee recorded on the event.
            return new ReadModel.Issues.Models.Activities.IssueDelegationRevertedActivity
            {
                Collaborator = new CollaboratorData{ UserId = issueDelegationRevertedActivity.EditorUserId},
                Assignee = new CollaboratorData{ UserId = issueDelegationRevertedActivity.PendingAssigneeUserId}
            };
        }
        
        /// <summary>
        /// Only the editor is recorded. The invited assignee is not copied into the entry.
        /// </summary>
        private static IssueActivity BuildAssigneeInvitationCancelled(AssigneeInvitationCancelledActivity issueDelegationCancelledActivity)
        {
            return new IssueAssigneeInvitationCancelledActivity
            {
                Collaborator = new CollaboratorData { UserId = issueDelegationCancelledActivity.EditorUserId }
            };
        }

        /// <summary>
        /// Only the editor is recorded, as with the other accept and reject entries.
        /// </summary>
        private static IssueActivity BuildAcceptedByAssignee(AcceptedByAssigneeActivity acceptedByAssigneeActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.AcceptedByAssigneeActivity
            {
                Collaborator = new CollaboratorData{ UserId = acceptedByAssigneeActivity.EditorUserId}
            };
        }

        /// <summary>
        /// Only the editor is recorded.
        /// </summary>
        private static IssueActivity BuildRejectedByAssignee(RejectedByAssigneeActivity rejectedByAssigneeActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.RejectedByAssigneeActivity
            {
                Collaborator = new CollaboratorData{ UserId = rejectedByAssigneeActivity.EditorUserId}
            };
        }

        /// <summary>
        /// Records the editor and the requester, but not the assignee.
        /// </summary>
        private static IssueActivity BuildIssueMovedToReview(IssueMovedToReviewActivity issueMovedToReviewActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.IssueMovedToReviewActivity
            {
                Collaborator = new CollaboratorData{ UserId = issueMovedToReviewActivity.EditorUserId},
                Requester = new CollaboratorData{ UserId = issueMovedToReviewActivity.RequesterUserId},
            };
        }

        /// <summary>
        /// Declared to return the concrete read-model type. It still fits the IssueActivity
        /// returned by BuildActivity.
        /// </summary>
        private static ReadModel.Issues.Models.Activities.IssueResolvedActivity BuildIssueResolved(IssueResolvedActivity issueResolvedActivity)
        {
            return new ReadModel.Issues.Models.Activities.IssueResolvedActivity
            {
                Collaborator = new CollaboratorData{ UserId = issueResolvedActivity.EditorUserId}
            };
        }

        /// <summary>
        /// Only the editor is recorded.
        /// </summary>
        private static IssueActivity BuildIssueReopened(IssueReopenedActivity issueReopenedActivity)
        {
            return new ReadModel.Issues.Models.Activities.IssueReopenedActivity
            {
                Collaborator = new CollaboratorData{ UserId = issueReopenedActivity.EditorUserId}
            };
        }

        /// <summary>
        /// Records the editor and the assignee.
        /// </summary>
        private static IssueActivity BuildIssueReviewDeclined(IssueReviewDeclinedActivity reviewDeclinedActivity)
        {
            return new ReadModel.Issues.Models.Activities.IssueReviewDeclinedActivity
            {
                Collaborator = new CollaboratorData{ UserId = reviewDeclinedActivity.EditorUserId},
                Assignee = new CollaboratorData{ UserId = reviewDeclinedActivity.AssigneeUserId}
            };
        }

        /// <summary>
        /// Only the editor is recorded.
        /// </summary>
        private static IssueActivity BuildIssueReviewWithdrawn(IssueReviewWithdrawnActivity reviewWithdrawnActivity)
        {
            return new ReadModel.Issues.Models.Activities.IssueReviewWithdrawnActivity
            {
                Collaborator = new CollaboratorData{ UserId = reviewWithdrawnActivity.EditorUserId}
            };
        }

        /// <summary>
        /// No data is copied, so the entry has no collaborator.
        /// </summary>
        private static IssueActivity BuildIssueRepeated()
        {
            return new ReadModel.Issues.Models.Activities.IssueRepeatedActivity();
        }

        /// <summary>
        /// Maps each comment content to its read-model form in order and sets the summary Text.
        /// </summary>
        private IssueActivity BuildCommentCreated(CommentCreatedActivity commentCreatedActivity)
        {
            // Read-model contents are added in the same order as the domain contents, so the
            // displayed comment keeps its original sequence.
            var contents = new List<CommentAddedActivity.CommentContent>();
            // If a comment has recordings but no text content, it shows this placeholder. When
            // several text contents exist, the last one wins. For example, a recording followed by
            // the text "ok" gives Text = "ok".
            string commentText = "<<recording>>";   
            // A comment with several parts, for example text, then recording, then transcription,
            // gives three entries here in that order.
            foreach (var content in commentCreatedActivity.Contents)
            {
                switch (content)
                {
                    case TextContent textContent:
                        contents.Add(new CommentAddedActivity.TextContent {Text = textContent.Text});
                        commentText = textContent.Text;
                        break;
                    case RecordingContent recordingContent:
                        // The recording URL is built from the attachment id as a string, plus the
                        // comment id, issue owner and issue, all taken from the comment-created
                        // activity.
                        contents.Add(new CommentAddedActivity.RecordingContent
                        {
                            Recording = new CommentAddedActivity.RecordingAttachment
                            {
                                AttachmentId = recordingContent.AttachmentId.ToString(),
                                Url = _issueRecordingUrlGenerator.CreateCommentRecordingUrl(recordingContent.AttachmentId.ToString(), 
                                    commentCreatedActivity.CommentId, 
                                    commentCreatedActivity.IssueOwnerId, commentCreatedActivity.IssueId)
                            }
                        });
                        break;
                    case TranscriptionContent transcriptionContent:
                        // Text and confidence are copied as they are. Later transcription changes
                        // update this same content in place.
                        contents.Add(new CommentAddedActivity.TranscriptionContent
                        {
                            Text = transcriptionContent.Text,
                            Confidence = transcriptionContent.Confidence
                        });
                        break;
                    // An unknown content type throws instead of being skipped. The feed update for
                    // this event then fails, rather than showing a comment with parts silently
                    // left out.
                    default: throw new ArgumentOutOfRangeException($"Comment content of type {content.GetType()} not supported");
                }
            }

            // A comment with no contents at all gets an empty Text, not the recording placeholder.
            if (!contents.Any())
            {
                commentText = "";
            }
            
            // CommentId is kept on the entry so later text changes, transcription changes and
            // removals can find this entry.
            return new CommentAddedActivity
            {
                CommentId = commentCreatedActivity.CommentId,
                Contents = contents,
                Collaborator = new CollaboratorData{ UserId = commentCreatedActivity.EditorUserId},
                Text = commentText
            };
        }

        /// <summary>
        /// Live path for text edits. The stream view's own Items list is edited in place through
        /// the writer.
        /// </summary>
        private void HandleCommentTextChanged(SharedActivityAppendedV1 activityAppended)
        {
            _writer.Update<SharedActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId),
                (view, e) =>
                {
                    var commentTextChanged = e.Activity as CommentTextChangedActivity;
                    // The append time becomes the comment's LastEditAt.
                    ChangeCommentText(view.Items, commentTextChanged, e.OccuredAt);
                }, activityAppended);
        }

        /// <summary>
        /// Static so the live handler can edit the view's items and the archive rebuild can edit
        /// its local list.
        /// </summary>
        private static void ChangeCommentText(IEnumerable<IssueActivity> activities, 
            CommentTextChangedActivity commentTextChanged, DateTime commentTextChangedAt)
        {
            // Stored comment ids are strings, so the event's id is turned into a string before
            // comparing.
            string commentId = commentTextChanged.CommentId.ToString();
            // Only the first matching comment entry is edited. If none exists in this feed, for
            // example because it was added before an archive that dropped it, the edit is ignored.
            var comment = activities
                .OfType<CommentAddedActivity>()
                .FirstOrDefault(x => x.CommentId == commentId);

            // If no comment entry matches, nothing changes and no entry is added.
            if (comment != null)
            {
                // A new CollaboratorData is made for each edit, and only Editor is changed. The
                // original author in Collaborator stays as it was.
                var collaborator = new CollaboratorData {UserId = commentTextChanged.EditorUserId};
                // Text is set to the event's value even when it is null. The null check below then
                // reads this field.
                comment.Text = commentTextChanged.Text;
                comment.Editor = collaborator;
                // The caller supplies the time. The live path passes the append time and the
                // archive rebuild passes the archived item's time.
                comment.LastEditAt = commentTextChangedAt;
                // Only the first text content is looked at. Any later text contents are left
                // untouched by this method.
                var commentTextContent = comment.Contents.OfType<CommentAddedActivity.TextContent>().FirstOrDefault();
                // A null new text removes the text content and leaves the other contents, such as
                // recordings and transcriptions. A non-null text updates the first text content,
                // or adds one if there is none. This keeps Text and Contents in step.
                if (comment.Text == null)
                {
                    // For example, contents [Text "a", Recording] with a null new text become
                    // [Recording], and Text becomes null.
                    if (commentTextContent != null)
                    {
                        comment.Contents.Remove(commentTextContent);
                    }
                }
                else
                {
                    if (commentTextContent == null)
                    {
                        // A comment created as recording only, for example, gets its first text
                        // content here. It is appended after the existing contents.
                        comment.Contents.Add(new CommentAddedActivity.TextContent()
                            {Text = commentTextChanged.Text});
                    }
                    else
                    {
                        // For example, contents [Text "a", Recording] with new text "b" become
                        // [Text "b", Recording], and Text becomes "b".
                        commentTextContent.Text = commentTextChanged.Text;
                    }
                }
            }
        }
        
        /// <summary>
        /// Live path for transcription changes, editing the stream view's Items through the writer.
        /// </summary>
        private void HandleCommentTranscriptionChanged(SharedActivityAppendedV1 activityAppended)
        {
            _writer.Update<SharedActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId),
                (view, e) =>
                {
                    var transcriptionChanged = e.Activity as CommentTranscriptionChangedActivity;
                    // Unlike text edits, no edit time or editor is passed, so LastEditAt and
                    // Editor do not change.
                    ChangeCommentTranscription(view.Items, transcriptionChanged);
                }, activityAppended);
        }

        /// <summary>
        /// Changes the transcription of a comment that already exists in the given list.
        /// </summary>
        private static void ChangeCommentTranscription(IEnumerable<IssueActivity> activities, 
            CommentTranscriptionChangedActivity transcriptionChanged)
        {
            // Converted to a string because stored comment entries hold their id as a string.
            string commentId = transcriptionChanged.CommentId.ToString();
            // Only the first comment entry with this id is edited.
            var comment = activities
                .OfType<CommentAddedActivity>()
                .FirstOrDefault(x => x.CommentId == commentId);
            
            // If the comment is not in this feed, the transcription change is ignored and nothing
            // is added.
            if (comment == null)
            {
                return;
            }
            
            // Only the first transcription content is considered. This matches the at-most-one
            // rule kept by the add branch below.
            var commentTranscription = comment.Contents.OfType<CommentAddedActivity.TranscriptionContent>().FirstOrDefault();

            // Each comment keeps at most one transcription, updated in place. The first change
            // adds it.
            if (commentTranscription == null)
            {
                // Added at the end of the contents, after any text and recordings.
                comment.Contents.Add(new CommentAddedActivity.TranscriptionContent
                {
                    Text = transcriptionChanged.Text,
                    Confidence = transcriptionChanged.Confidence
                });
            }
            else
            {
                // Text and confidence are both replaced, so the new values fully replace the old
                // ones.
                commentTranscription.Text = transcriptionChanged.Text;
                commentTranscription.Confidence = transcriptionChanged.Confidence;
            }
        }
        
        /// <summary>
        /// Live path for comment removal, editing the stream view's Items through the writer.
        /// </summary>
        private void HandleCommentRemoved(SharedActivityAppendedV1 activityAppended)
        {
            _writer.Update<SharedActivityAppendedV1>(new ActivityStreamById(activityAppended.StreamId),
                (view, e) =>
                {
                    var commentRemoved = e.Activity as CommentRemovedActivity;
                    // Takes the view's list directly, so the removal shows in the view once the
                    // writer persists the update.
                    RemoveComment(view.Items, commentRemoved);
                }, activityAppended);
        }

        /// <summary>
        /// Works on a list so the live view and the archive rebuild share the same removal logic.
        /// </summary>
        private static void RemoveComment(IList<IssueActivity> activities, CommentRemovedActivity commentRemoved)
        {
            // Only comment-added entries are searched. Entries of other types are never removed
            // here.
            var comment = activities
                .OfType<CommentAddedActivity>()
                .FirstOrDefault(x => x.CommentId == commentRemoved.CommentId.Value);

            // If the comment is not in this feed, nothing happens and no error is raised.
            if (comment != null)
            {
                // Only the comment-added entry is removed. Other entries with the same comment id
                // are left alone.
                activities.Remove(comment);
            }
        }
        
        /// <summary>
        /// No data is copied, so the entry has no collaborator.
        /// </summary>
        private static IssueActivity BuildIssueActivatedAfterDelay()
        {
            return new ReadModel.Issues.Models.Activities.IssueActivatedAfterDelayActivity();
        }

        /// <summary>
        /// Instance method because the thumbnail URL needs _attachmentThumbnailsUrlGenerator.
        /// </summary>
        private IssueActivity BuildAttachmentAdded(Id<Issue> issueId, AttachmentAddedActivity attachmentAddedActivity)
        {
            // The thumbnail URL is built from the attachment id, the issue owner and the issue.
            // That is why the shared handler and the archive rebuild both pass the issue id in.
            Id<User> ownerId = attachmentAddedActivity.IssueOwnerUserId;
            // Attachment id, name and thumbnail availability are copied from the domain activity.
            // The URL is built whether or not IsThumbnailAvailable is true.
            var attachment = new AttachmentData
            {
                Id = attachmentAddedActivity.AttachmentId.ToString(),
                Name = attachmentAddedActivity.Name,
                Thumbnail = new AttachmentData.ThumbnailData
                {
                    Url = _attachmentThumbnailsUrlGenerator.CreateThumbnailUrl (
                        attachmentAddedActivity.AttachmentId.ToString(), ownerId.Value, issueId.Value),
                    IsAvailable = attachmentAddedActivity.IsThumbnailAvailable
                }
            };
            
            // The same id, name and availability are also set directly on the entry, so they
            // appear both there and inside Attachment.
            return new VotingAttachmentAddedActivity {
                Collaborator = new CollaboratorData{ UserId = attachmentAddedActivity.EditorUserId},
                AttachmentId = attachmentAddedActivity.AttachmentId.ToString(),
                Attachment = attachment,
                Name = attachmentAddedActivity.Name,
                ThumbnailAvailable = attachmentAddedActivity.IsThumbnailAvailable
            };
        }

        /// <summary>
        /// Only the editor and the attachment name are recorded. No id or URL is kept for a removed
        /// attachment.
        /// </summary>
        private static IssueActivity BuildAttachmentRemoved(AttachmentRemovedActivity attachmentRemovedActivity)
        {
            return new VotingAttachmentRemovedActivity {
                Collaborator = new CollaboratorData{ UserId = attachmentRemovedActivity.EditorUserId}, Name = attachmentRemovedActivity.Name };
        }

        /// <summary>
        /// No data is copied, so the entry has no collaborator.
        /// </summary>
        private static IssueActivity BuildReminderActivated()
        {
            return new ReadModel.Issues.Models.Activities.IssueReminderActivatedActivity();
        }

        /// <summary>
        /// No data is copied, so the entry has no collaborator or mail details.
        /// </summary>
        private static IssueActivity BuildMailReceived()
        {
            return new ReadModel.Issues.Models.Activities.MailReceivedActivity();
        }

        /// <summary>
        /// Records the editor and the checked item's title, copied into SubtaskTitle.
        /// </summary>
        private static IssueActivity BuildChecklistItemChecked(ChecklistItemCheckedActivity checklistItemCheckedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.ChecklistItemCheckedActivity
            {
                Collaborator = new CollaboratorData{ UserId = checklistItemCheckedActivity.EditorUserId}, 
                SubtaskTitle = checklistItemCheckedActivity.Title
            };
        }
        
        /// <summary>
        /// Records the editor and the new requester. The previous requester is not copied.
        /// </summary>
        private static IssueActivity BuildRequesterChanged(RequesterChangedActivity requesterChangedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.RequesterChangedActivity
            {
                Collaborator = new CollaboratorData{ UserId = requesterChangedActivity.EditorUserId}, 
                NewRequester = new CollaboratorData{ UserId = requesterChangedActivity.NewRequesterUserId}
            };
        }
        
        /// <summary>
        /// Collaborator here is the user who did the pinging, which is the other party from the
        /// recipient's point of view.
        /// </summary>
        private static IssueActivity BuildYouHaveBeenPinged(YouHaveBeenPingedActivity youHaveBeenPingedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.YouHaveBeenPingedActivity
            {
                Collaborator = new CollaboratorData{ UserId = youHaveBeenPingedActivity.PingingUserUserId }, 
            };
        }
        
        /// <summary>
        /// Collaborator here is the user who was pinged, which again is the other party, not the
        /// recipient.
        /// </summary>
        private static IssueActivity BuildPingedByYou(PingedByYouActivity pingedByYouActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.PingedByYouActivity
            {
                Collaborator = new CollaboratorData{ UserId = pingedByYouActivity.PingedUserUserId }, 
            };
        }

        /// <summary>
        /// Only the editor is recorded.
        /// </summary>
        private static IssueActivity BuildCycleRemoved(CycleRemovedActivity cycleRemovedActivity)
        {
            return new IssueCycleRemovedActivity
            {
                Collaborator = new CollaboratorData() {UserId = cycleRemovedActivity.EditorUserId},
            };
        }

        /// <summary>
        /// Records both the pinging user, as collaborator, and the pinged user, since this entry is
        /// shared rather than private.
        /// </summary>
        private static IssueActivity BuildUserPingedPublicly(UserPingedPubliclyActivity userPingedPubliclyActivity)
        {
            return new ReadModel.Issues.Models.Activities.UserPingedPubliclyActivity
            {
                Collaborator = new CollaboratorData() {UserId = userPingedPubliclyActivity.PingingUserUserId},
                PingedCollaborator = new CollaboratorData() {UserId = userPingedPubliclyActivity.PingedUserUserId}
            };
        }

        /// <summary>
        /// NewRequester holds the pending requester, who has been invited but has not yet accepted.
        /// </summary>
        private static IssueActivity BuildRequesterInvited(RequesterInvitedActivity requesterInvitedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.RequesterInvitedActivity
            {
                Collaborator = new CollaboratorData{ UserId = requesterInvitedActivity.EditorUserId}, 
                NewRequester = new CollaboratorData{ UserId = requesterInvitedActivity.PendingRequesterUserId}
            };
        }

        /// <summary>
        /// Only the editor is recorded.
        /// </summary>
        private static IssueActivity BuildRequesterAccepted(RequesterAcceptedActivity requesterAcceptedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.RequesterAcceptedActivity
            {
                Collaborator = new CollaboratorData{ UserId = requesterAcceptedActivity.EditorUserId}
            };
        }
        
        /// <summary>
        /// Only the editor is recorded.
        /// </summary>
        private static IssueActivity BuildRequesterRejected(RequesterRejectedActivity requesterRejectedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.RequesterRejectedActivity
            {
                Collaborator = new CollaboratorData{ UserId = requesterRejectedActivity.EditorUserId}
            };
        }
        
        /// <summary>
        /// Only the editor is recorded. The pending requester is not copied.
        /// </summary>
        private static IssueActivity BuildRequesterInvitationReverted(RequesterInvitationRevertedActivity requesterInvitationRevertedActivity)
        {
            return new TaskManager.ReadModel.Issues.Models.Activities.IssueRequesterInvitationCanceledActivity
            {
                Collaborator = new CollaboratorData{ UserId = requesterInvitationRevertedActivity.EditorUserId}
            };
        }
    }
}
