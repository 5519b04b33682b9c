/*
 * Rewrites issue events stored in older shapes into their current shapes, one old event at a time.
 * The protected Upcast override matches the incoming event on its type and hands it to one private
 * overload per old type; each overload copies fields across, fills fields the old shape lacked
 * with fixed values, and passes the old event itself to the new constructor. Most overloads return
 * exactly one event. IssueCreatedV1 (when flagged Maybe), IssueAssigneeInvitationAttachedV1 and
 * IssueAssigneeInvitationDetachedV1 split into two events, and only these draw a fresh event id
 * from the supplied generator for the extra one. Several old types fold into one new type, and
 * some become a different event altogether, such as a maybe marking turning into a delay.
 */
using System.Text.Json;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Cycles;

using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Comments.Events;
using TaskManager.Domain.Issues.Events;
using TaskManager.Domain.Issues.Events.AttachmentAdded;
using TaskManager.Domain.Issues.Events.CommentAdded;
using TaskManager.Domain.Issues.Events.DelaySet;
using TaskManager.Domain.Issues.Events.DescriptionChanged;
using TaskManager.Domain.Issues.Events.ExternalLinkAdded;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationDetached;
using TaskManager.Domain.Issues.Events.IssueAssigneeSet;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.IssueCycleRemoved;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using IssueMarkedAsActive = TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using TaskManager.Domain.Issues.Events.IssueMarkedAsMaybe;
using TaskManager.Domain.Issues.Events.IssueMovedToReview;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueRepetitionSkipped;
using TaskManager.Domain.Issues.Events.IssueRequesterAccepted;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Events.PendingAssigneeAttached;
using TaskManager.Domain.Issues.Events.PendingAssigneeDetached;
using TaskManager.Domain.Issues.Events.RequesterInvitationReverted;
using TaskManager.Domain.Issues.Events.RequesterInvited;
using TaskManager.Domain.Issues.Events.RequesterSet;
using RequesterSet = TaskManager.Domain.Issues.Events.RequesterSet;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using DomainEvent = TaskManager.EventSourcing.Events.DomainEvent;
using TextContent = TaskManager.Domain.Issues.Comments.TextContent;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public partial class IssueUpcastingService : EventsUpcastingService<Issue>
{
    /// <summary>
    /// Dispatches on the runtime type of the event. The id generator is forwarded only to the three
    /// overloads that can emit a second event, because that second event needs an id of its own.
    /// Any event type not listed, current versions included, falls to the discard arm and yields
    /// null rather than an empty collection, so a caller has to handle null as its own case.
    /// Supporting another old version means adding both an arm here and a matching private overload
    /// below.
    /// </summary>
    protected override IReadOnlyCollection<IEvent> Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator)
    {
        // The first arm whose type the event matches is taken, and that overload's result is
        // returned unchanged.
        return @event switch
        {
            CommentAddedV1 commentAdded                         => Upcast(commentAdded),
            CommentCreatedV1 commentCreated                     => Upcast(commentCreated),
            CommentCreatedV2 commentCreated                     => Upcast(commentCreated),
            CommentCreatedV3 commentCreated                     => Upcast(commentCreated),
            CommentCreatedV4 commentCreated                     => Upcast(commentCreated),
            CommentCreatedV5 commentCreated                     => Upcast(commentCreated),
            IssueMarkedAsMaybeV1 markedAsMaybe                  => Upcast(markedAsMaybe),
            IssueMarkedAsActiveV1 markedAsActive                => Upcast(markedAsActive),
            IssueMarkedAsActiveV2 markedAsActive                => Upcast(markedAsActive),
            IssueMarkedAsActiveV3 markedAsActive                => Upcast(markedAsActive),
            IssueCreatedV1 issueCreated                         => Upcast(issueCreated, eventIdGenerator),
            IssueCycleSetV1 issueCycleSet                       => Upcast(issueCycleSet),
            IssueCycleRemovedV1 issueCycleRemoved               => Upcast(issueCycleRemoved),
            IssueCycleRemovedV2 issueCycleRemoved               => Upcast(issueCycleRemoved),
            IssueCreatedV2 issueCreated                         => Upcast(issueCreated),
            IssueRepeatedV1 issueRepeated                       => Upcast(issueRepeated),
            IssueRepeatedV2 issueRepeated                       => Upcast(issueRepeated),
            IssueRepetitionIgnoredV1 repetitionIgnored          => Upcast(repetitionIgnored),
            IssueDelegationRevertedV1 issueDelegationReverted   => Upcast(issueDelegationReverted),
            IssueResolvedV1 issueResolved                       => Upcast(issueResolved),
            IssueResolvedV2 issueResolved                       => Upcast(issueResolved),
            IssueResolvedV3 issueResolved                       => Upcast(issueResolved),
            RequesterInvitationRevertedV1 invitationReverted    => Upcast(invitationReverted),
            IssueMovedToReviewV1 issueMovedToReview             => Upcast(issueMovedToReview),
            IssueAssigneeInvitationAttachedV1 invitationAttached  => Upcast(invitationAttached, eventIdGenerator),
            IssueAssigneeInvitationAttachedV2 invitationAttached  => Upcast(invitationAttached),
            IssueAssigneeInvitationAttachedV3 invitationAttached  => Upcast(invitationAttached),
            IssueAssigneeInvitationDetachedV1 invitationDetached  => Upcast(invitationDetached, eventIdGenerator),
            PendingAssigneeDetachedV1 assigneeDetached            => Upcast(assigneeDetached),
            IssueAssigneeAcceptedV1 assigneeAccepted              => Upcast(assigneeAccepted),
            DescriptionChangedV1 descriptionChanged               => Upcast(descriptionChanged),
            RequesterInvitedV1 requesterInvited                 => Upcast(requesterInvited),
            RequesterAcceptedV1 requesterAccepted               => Upcast(requesterAccepted),
            RequesterAcceptedV2 requesterAccepted               => Upcast(requesterAccepted),
            RequesterSetV1 requesterSet                         => Upcast(requesterSet),
            IssueArchivedV1 issueArchived                       => Upcast(issueArchived),
            IssueArchivedV2 issueArchived                       => Upcast(issueArchived),
            IssueArchivedV3 issueArchived                       => Upcast(issueArchived),
            IssueArchivedV4 issueArchived                       => Upcast(issueArchived),
            AttachmentAddedV1 attachmentAdded                   => Upcast(attachmentAdded),
            ExternalLinkAddedV1 externalLinkAdded               => Upcast(externalLinkAdded),
            _ => null,
        };
    }

    /// <summary>
    /// Maps the first external-link shape onto the second, copying link id, issue id, type, URL and
    /// creator unchanged.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(ExternalLinkAddedV1 externalLinkAdded)
    {
        // The field that the second shape adds gets null, and the cast gives that null a string
        // type. The array's element type is ExternalLinkAddedV2, and array covariance lets it be
        // returned as a read-only collection of IEvent.
        return new[]
        {
            new ExternalLinkAddedV2(externalLinkAdded.ExternalLinkId,
                                    externalLinkAdded.IssueId,
                                    externalLinkAdded.Type,
                                    externalLinkAdded.Url,
                                    (string)null,
                                    externalLinkAdded.CreatedByUserId,
                                    externalLinkAdded)
        };
    }

    /// <summary>
    /// Maps the first attachment shape onto the second, deriving a file extension from the stored
    /// name.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(AttachmentAddedV1 attachmentAdded)
    {
        // For a name like "report.pdf" this gives "pdf". The leading dot is removed by
        // TrimStart. A null name gives a null extension.
        var extension = Path.GetExtension(attachmentAdded.Name)?.TrimStart('.');
        // Apart from the derived extension, one new argument is filled with null and another with
        // true; author, issue, owner, attachment id, name and thumbnail flag copy across. For a
        // name with no dot, such as "README", GetExtension returns an empty string, so the
        // extension is empty rather than null.
        return new[]
        {
            new AttachmentAddedV2(attachmentAdded.AuthorUserId,
                                  attachmentAdded.IssueId,
                                  attachmentAdded.IssueOwnerId,
                                  attachmentAdded.AttachmentId,
                                  attachmentAdded.Name,
                                  extension,
                                  null,
                                  attachmentAdded.ThumbnailAvailable,
                                  true,
                                  attachmentAdded),
        };
    }

    /// <summary>
    /// Turns an accepted-requester event into a requester-set event, so acceptance and direct
    /// setting come out as one event type.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(RequesterAcceptedV1 requesterAccepted)
    {
        // The old shape holds only the collaborator, so editor, previous requester and new
        // requester are all built from that one user id, and assignee is null. A reader of the new
        // event therefore sees the same user as both the previous and the new requester.
        return new[]
        {
            new RequesterSetV2(
                requesterAccepted.IssueId,
                editor: RequesterSet.Editor.WithUserId(requesterAccepted.CollaboratorId),
                previousRequester: RequesterSet.PreviousRequester.WithUserId(requesterAccepted.CollaboratorId),
                newRequester: RequesterSet.NewRequester.WithUserId(requesterAccepted.CollaboratorId),
                assignee: null,
                requesterAccepted)
        };
    }

    /// <summary>
    /// Same mapping as the first accepted-requester overload; it exists separately because the
    /// switch needs one parameter type per old class.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(RequesterAcceptedV2 requesterAccepted)
    {
        // CollaboratorId again fills all three role slots, and assignee stays null.
        return new[]
        {
            new RequesterSetV2(
                requesterAccepted.IssueId,
                editor: RequesterSet.Editor.WithUserId(requesterAccepted.CollaboratorId),
                previousRequester: RequesterSet.PreviousRequester.WithUserId(requesterAccepted.CollaboratorId),
                newRequester: RequesterSet.NewRequester.WithUserId(requesterAccepted.CollaboratorId),
                assignee: null,
                requesterAccepted)
        };
    }

    /// <summary>
    /// Turns the first requester-set shape into the second, using the same one-user rule as the
    /// accepted events.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(RequesterSetV1 requesterSet)
    {
        // The editor, previous requester and new requester all come from CollaboratorId, and
        // assignee is null.
        return new[]
        {
            new RequesterSetV2(
                requesterSet.IssueId,
                editor: RequesterSet.Editor.WithUserId(requesterSet.CollaboratorId),
                previousRequester: RequesterSet.PreviousRequester.WithUserId(requesterSet.CollaboratorId),
                newRequester: RequesterSet.NewRequester.WithUserId(requesterSet.CollaboratorId),
                assignee: null,
                requesterSet)
        };
    }

    /// <summary>
    /// Lifts the first archived-issue snapshot straight to the fifth shape, skipping the versions
    /// in between.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueArchivedV1 issueArchivedV1)
    {
        // Each archived comment is rebuilt in the second comment shape with its id, author and
        // reactions, plus an empty mention list and an empty list of longs that the old comment
        // did not hold. ToList runs the projection once, so the new event gets a finished list
        // rather than a lazy query over the old comments.
        var archivedIssueCommentV2s = issueArchivedV1.Comments.Select(x => new ArchivedIssueCommentV2(x.Id,
                                                                                                       x.AuthorUserId,
                                                                                                       x.Reactions,
                                                                                                       Array.Empty<ArchivedCommentMentionV1>(),
                                                                                                       Array.Empty<long>())).ToList();

        // Every snapshot field passes across by position except the workgroup section, which the
        // first shape lacked and is set to null. The argument order must follow the
        // IssueArchivedV5 constructor exactly: most arguments are positional, and swapping two
        // fields of the same type would still compile.
        return new[]
        {

            new IssueArchivedV5(issueArchivedV1.Id,
                                issueArchivedV1.Version,
                                issueArchivedV1.IssueCreatedAt,
                                issueArchivedV1.Attachments,
                                issueArchivedV1.AbortedAttachments,
                                issueArchivedV1.IssueCreatorId,
                                issueArchivedV1.StatesHistory,
                                issueArchivedV1.CurrentState,
                                issueArchivedV1.CycleId,
                                issueArchivedV1.AssigneeId,
                                issueArchivedV1.RequesterId,
                                issueArchivedV1.ProjectId,
                                issueArchivedV1.Title,
                                issueArchivedV1.DescriptionContents,
                                issueArchivedV1.DueDate,
                                issueArchivedV1.Delay,
                                issueArchivedV1.Reminders,
                                issueArchivedV1.ChecklistItems,
                                issueArchivedV1.ResolvedAt,
                                issueArchivedV1.AssigneeInvitationId,
                                issueArchivedV1.WorkgroupId,
                                workgroupSectionId: null,
                                issueArchivedV1.AcknowledgedCycleOccurenceDate,
                                issueArchivedV1.DescriptionLastEditDate,
                                issueArchivedV1.IsDeleted,
                                issueArchivedV1.PerformedCycleOccurrences,
                                issueArchivedV1.IssueLock,
                                issueArchivedV1.AlreadyDisposedLocks,
                                archivedIssueCommentV2s,
                                issueArchivedV1)
        };
    }

    /// <summary>
    /// Second archived shape to the fifth; it differs from the first-shape overload only in keeping
    /// its own workgroup section.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueArchivedV2 issueArchived)
    {
        // Comments are converted exactly as in the first-shape overload, with empty mentions and
        // an empty list of longs.
        var archivedIssueCommentV2s = issueArchived.Comments.Select(x => new ArchivedIssueCommentV2(x.Id,
            x.AuthorUserId,
            x.Reactions,
            Array.Empty<ArchivedCommentMentionV1>(),
            Array.Empty<long>()
        )).ToList();

        // Here WorkgroupSectionId comes from the event instead of being null.
        return new[]
        {
            new IssueArchivedV5(issueArchived.Id,
                                issueArchived.Version,
                                issueArchived.IssueCreatedAt,
                                issueArchived.Attachments,
                                issueArchived.AbortedAttachments,
                                issueArchived.IssueCreatorId,
                                issueArchived.StatesHistory,
                                issueArchived.CurrentState,
                                issueArchived.CycleId,
                                issueArchived.AssigneeId,
                                issueArchived.RequesterId,
                                issueArchived.ProjectId,
                                issueArchived.Title,
                                issueArchived.DescriptionContents,
                                issueArchived.DueDate,
                                issueArchived.Delay,
                                issueArchived.Reminders,
                                issueArchived.ChecklistItems,
                                issueArchived.ResolvedAt,
                                issueArchived.AssigneeInvitationId,
                                issueArchived.WorkgroupId,
                                issueArchived.WorkgroupSectionId,
                                issueArchived.AcknowledgedCycleOccurenceDate,
                                issueArchived.DescriptionLastEditDate,
                                issueArchived.IsDeleted,
                                issueArchived.PerformedCycleOccurrences,
                                issueArchived.IssueLock,
                                issueArchived.AlreadyDisposedLocks,
                                archivedIssueCommentV2s,
                                issueArchived)
        };
    }

    /// <summary>
    /// Third archived shape; its mapping is identical to the second shape's.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueArchivedV3 issueArchived)
    {
        // Comments still need conversion to the second comment shape at this version.
        var archivedIssueCommentV2s = issueArchived.Comments.Select(x => new ArchivedIssueCommentV2(x.Id,
            x.AuthorUserId,
            x.Reactions,
            Array.Empty<ArchivedCommentMentionV1>(),
            Array.Empty<long>()
        )).ToList();

        return new[]
        {
            new IssueArchivedV5(issueArchived.Id,
                                issueArchived.Version,
                                issueArchived.IssueCreatedAt,
                                issueArchived.Attachments,
                                issueArchived.AbortedAttachments,
                                issueArchived.IssueCreatorId,
                                issueArchived.StatesHistory,
                                issueArchived.CurrentState,
                                issueArchived.CycleId,
                                issueArchived.AssigneeId,
                                issueArchived.RequesterId,
                                issueArchived.ProjectId,
                                issueArchived.Title,
                                issueArchived.DescriptionContents,
                                issueArchived.DueDate,
                                issueArchived.Delay,
                                issueArchived.Reminders,
                                issueArchived.ChecklistItems,
                                issueArchived.ResolvedAt,
                                issueArchived.AssigneeInvitationId,
                                issueArchived.WorkgroupId,
                                issueArchived.WorkgroupSectionId,
                                issueArchived.AcknowledgedCycleOccurenceDate,
                                issueArchived.DescriptionLastEditDate,
                                issueArchived.IsDeleted,
                                issueArchived.PerformedCycleOccurrences,
                                issueArchived.IssueLock,
                                issueArchived.AlreadyDisposedLocks,
                                archivedIssueCommentV2s,
                                issueArchived)
        };
    }

    /// <summary>
    /// The fourth archived shape already holds comments in the form the fifth expects, so no
    /// conversion step is needed.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueArchivedV4 issueArchived)
    {
        // Every field, comments included, is passed through as is; the fifth shape differs only in
        // type.
        return new[]
        {
            new IssueArchivedV5(issueArchived.Id,
                                issueArchived.Version,
                                issueArchived.IssueCreatedAt,
                                issueArchived.Attachments,
                                issueArchived.AbortedAttachments,
                                issueArchived.IssueCreatorId,
                                issueArchived.StatesHistory,
                                issueArchived.CurrentState,
                                issueArchived.CycleId,
                                issueArchived.AssigneeId,
                                issueArchived.RequesterId,
                                issueArchived.ProjectId,
                                issueArchived.Title,
                                issueArchived.DescriptionContents,
                                issueArchived.DueDate,
                                issueArchived.Delay,
                                issueArchived.Reminders,
                                issueArchived.ChecklistItems,
                                issueArchived.ResolvedAt,
                                issueArchived.AssigneeInvitationId,
                                issueArchived.WorkgroupId,
                                issueArchived.WorkgroupSectionId,
                                issueArchived.AcknowledgedCycleOccurenceDate,
                                issueArchived.DescriptionLastEditDate,
                                issueArchived.IsDeleted,
                                issueArchived.PerformedCycleOccurrences,
                                issueArchived.IssueLock,
                                issueArchived.AlreadyDisposedLocks,
                                issueArchived.Comments,
                                issueArchived)
        };
    }

    /// <summary>
    /// Oldest comment shape: plain text, no attachment field, no mentions.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CommentAddedV1 commentAddedV1)
    {
        // The text becomes a one-element content list holding a single text block, the form that
        // later shapes store directly in Contents.
        var textContent = new List<CommentContent> { new TextContent(commentAddedV1.Text) };
        // This shape has no attachment field, so the attachment list is always empty.
        var attachments = Array.Empty<long>();
        // The second argument is Id<User>.Unknown in every comment overload here. Mentions is null
        // rather than an empty list, as in all overloads before the fifth comment shape.
        return new List<IEvent>
        {
            new CommentCreatedV6(commentAddedV1.AuthorUserId,
                Id<User>.Unknown,
                commentAddedV1.IssueId,
                commentAddedV1.CommentId,
                textContent,
                Mentions: null,
                attachments,
                commentAddedV1.DateCreated,
                commentAddedV1),
        };
    }

    /// <summary>
    /// First comment-created shape: text plus an optional single attachment id.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CommentCreatedV1 commentCreatedV1)
    {
        var textContent = new List<CommentContent> { new TextContent(commentCreatedV1.Text) };
        // A nullable attachment id becomes a zero- or one-element array: null gives an empty
        // array, and an id of 42 gives [42].
        var attachments = commentCreatedV1.AttachmentId is null
            ? Array.Empty<long>()
            : new[] { commentCreatedV1.AttachmentId.Value };
        return new List<IEvent>
        {
            new CommentCreatedV6(commentCreatedV1.AuthorUserId,
                Id<User>.Unknown,
                commentCreatedV1.IssueId,
                commentCreatedV1.CommentId,
                textContent,
                Mentions: null,
                attachments,
                commentCreatedV1.DateCreated,
                commentCreatedV1),
        };
    }

    /// <summary>
    /// Second comment-created shape; converted exactly as the first.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CommentCreatedV2 commentCreatedV2)
    {
        var textContent = new List<CommentContent> { new TextContent(commentCreatedV2.Text) };
        // Same zero-or-one attachment rule as above.
        var attachments = commentCreatedV2.AttachmentId is null
            ? Array.Empty<long>()
            : new[] { commentCreatedV2.AttachmentId.Value };
        return new List<IEvent>
        {
            new CommentCreatedV6(commentCreatedV2.AuthorUserId,
                Id<User>.Unknown,
                commentCreatedV2.IssueId,
                commentCreatedV2.CommentId,
                textContent,
                Mentions: null,
                attachments,
                commentCreatedV2.DateCreated,
                commentCreatedV2),
        };
    }

    /// <summary>
    /// From the third shape on, the contents are already a content list and are passed through
    /// instead of being wrapped.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CommentCreatedV3 commentCreatedV3)
    {
        var attachments = commentCreatedV3.AttachmentId is null
            ? Array.Empty<long>()
            : new[] { commentCreatedV3.AttachmentId.Value };
        // Contents go in unchanged; only the attachment id is reshaped, and mentions remain null.
        return new List<IEvent>
        {
            new CommentCreatedV6(commentCreatedV3.AuthorUserId,
                Id<User>.Unknown,
                commentCreatedV3.IssueId,
                commentCreatedV3.CommentId,
                commentCreatedV3.Contents,
                Mentions: null,
                attachments,
                commentCreatedV3.DateCreated,
                commentCreatedV3),
        };
    }

    /// <summary>
    /// Fourth comment shape; mapped the same way as the third.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CommentCreatedV4 commentCreated)
    {
        var attachments = commentCreated.AttachmentId is null
            ? Array.Empty<long>()
            : new[] { commentCreated.AttachmentId.Value };
        return new List<IEvent>
        {
            new CommentCreatedV6(commentCreated.AuthorUserId,
                Id<User>.Unknown,
                commentCreated.IssueId,
                commentCreated.CommentId, commentCreated.Contents,
                Mentions: null,
                attachments,
                commentCreated.DateCreated,
                commentCreated),
        };
    }

    /// <summary>
    /// The fifth shape is the only comment shape that carries mentions, and they are copied over;
    /// every earlier overload passes null.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(CommentCreatedV5 commentCreated)
    {
        var attachments = commentCreated.AttachmentId is null
            ? Array.Empty<long>()
            : new[] { commentCreated.AttachmentId.Value };
        return new List<IEvent>
        {
            new CommentCreatedV6(commentCreated.AuthorUserId,
                Id<User>.Unknown,
                commentCreated.IssueId,
                commentCreated.CommentId,
                commentCreated.Contents,
                commentCreated.Mentions,
                attachments,
                commentCreated.DateCreated,
                commentCreated),
        };
    }

    /// <summary>
    /// A maybe marking becomes a delay set to an InfiniteDelay, so an issue postponed without a
    /// date comes out as a delay event.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMarkedAsMaybeV1 markedAsMaybeV1)
    {
        // Event id and occurrence time are read through the DomainEvent cast and passed
        // explicitly, so the new event keeps the old event's id and time.
        return new List<IEvent>
        {
            new DelaySetV1(markedAsMaybeV1.IssueId,
                           markedAsMaybeV1.EditorId,
                           new InfiniteDelay(),
                           ((DomainEvent)markedAsMaybeV1).EventId,
                           ((DomainEvent)markedAsMaybeV1).OccuredAt),
        };
    }

    /// <summary>
    /// Marking as active maps to the fourth shape, with a RemovedDelay for the delay argument and
    /// null for the last one; editor, issue and state copy across.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMarkedAsActiveV1 markedAsActiveV1)
    {
        return new List<IEvent>
        {
            new IssueMarkedAsActiveV4(markedAsActiveV1,
                                      markedAsActiveV1.EditorId,
                                      markedAsActiveV1.IssueId,
                                      markedAsActiveV1.State,
                                      new IssueMarkedAsActive.RemovedDelay(),
                                      null),
        };
    }

    /// <summary>
    /// Second active shape, mapped exactly as the first.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMarkedAsActiveV2 markedAsActiveV1)
    {
        return new List<IEvent>
        {
            new IssueMarkedAsActiveV4(markedAsActiveV1,
                                      markedAsActiveV1.EditorId,
                                      markedAsActiveV1.IssueId,
                                      markedAsActiveV1.State,
                                      new IssueMarkedAsActive.RemovedDelay(),
                                      null),
        };
    }

    /// <summary>
    /// Third active shape, mapped as the first two. In these constructors the old event goes first,
    /// whereas most constructors in this class take it last.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMarkedAsActiveV3 markedAsActive)
    {
        return new List<IEvent>
        {
            new IssueMarkedAsActiveV4(markedAsActive,
                                      markedAsActive.EditorId,
                                      markedAsActive.IssueId,
                                      markedAsActive.State,
                                      new IssueMarkedAsActive.RemovedDelay(),
                                      null),
        };
    }

    /// <summary>
    /// First issue-created shape, which expands into one or two events depending on its Maybe flag.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueCreatedV1 issueCreatedV1, IGenerateNextEventId eventIdGenerator)
    {
        // The creator id is passed twice, filling two user slots of the third shape; assignee,
        // issue id, title and state copy across.
        var events = new List<IEvent>
        {
            new IssueCreatedV3(issueCreatedV1.CreatorId,
                issueCreatedV1.CreatorId,
                issueCreatedV1.AssigneeId,
                issueCreatedV1.Id,
                issueCreatedV1.Title,
                issueCreatedV1.State, issueCreatedV1),
        };

        // Only issues created with the Maybe flag get the extra delay event; all others return a
        // single creation event.
        if (issueCreatedV1.Maybe)
        {
            // The delay event needs its own id, which the generator derives from the source event;
            // GetNextId is called only in this branch.
            long version = eventIdGenerator.GetNextId(issueCreatedV1);
            // The delay event follows the creation event in the returned list and uses the
            // creation time, with the creator as editor.
            events.Add(new DelaySetV1(issueCreatedV1.Id,
                                      issueCreatedV1.CreatorId,
                                      new InfiniteDelay(),
                                      version,
                                      ((DomainEvent)issueCreatedV1).OccuredAt));
        }

        // The list holds the creation event first and, for Maybe issues, the delay second.
        return events;
    }

    /// <summary>
    /// The second issue-created shape maps like the first but never adds a delay event, so no id
    /// generator is needed.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueCreatedV2 issueCreatedV2)
    {
        return new List<IEvent>
        {
            new IssueCreatedV3(
                issueCreatedV2.CreatorId,
                issueCreatedV2.CreatorId,
                issueCreatedV2.AssigneeId,
                issueCreatedV2.Id,
                issueCreatedV2.Title,
                issueCreatedV2.State, issueCreatedV2),
        };
    }

    /// <summary>
    /// Cycle-set: the second shape takes one more argument, filled with null.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueCycleSetV1 issueCycleSetV1)
    {
        // Collaborator, issue, cycle, next occurrence and new state copy across unchanged.
        return new List<IEvent>
        {
            new IssueCycleSetV2(issueCycleSetV1.CollaboratorUserId,
                issueCycleSetV1.IssueId,
                issueCycleSetV1.CycleId,
                issueCycleSetV1.NextOccurence,
                issueCycleSetV1.NewState,
                null,
                issueCycleSetV1),
        };
    }
    /// <summary>
    /// The first cycle-removed shape holds no state information, so both state arguments of the
    /// third shape are set to Draft.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueCycleRemovedV1 issueCycleRemovedV1)
    {
        return new List<IEvent>
        {
            new IssueCycleRemovedV3(issueCycleRemovedV1.CollaboratorUserId,
                issueCycleRemovedV1.IssueId,
                issueCycleRemovedV1.CycleId,
                IssueState.Draft, IssueState.Draft, issueCycleRemovedV1),
        };
    }
    /// <summary>
    /// The second cycle-removed shape also lacks states and gets the same Draft defaults.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueCycleRemovedV2 issueCycleRemovedV2)
    {
        return new List<IEvent>
        {
            new IssueCycleRemovedV3(issueCycleRemovedV2.CollaboratorUserId,
                issueCycleRemovedV2.IssueId,
                issueCycleRemovedV2.CycleId,
                IssueState.Draft, IssueState.Draft, issueCycleRemovedV2),
        };
    }

    /// <summary>
    /// First repeated shape: it has no occurrence number, occurrence id or due date.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueRepeatedV1 issueRepeatedV1)
    {
        var issueId = issueRepeatedV1.IssueId;
        var cycleId = issueRepeatedV1.CycleId;
        // The occurrence number is taken as 0 and the occurrence id is built as "<cycle id>:0";
        // for example, a cycle id of "abc" gives "abc:0".
        var cycleOccurenceId = $"{issueRepeatedV1.CycleId}:0";
        // default fills the due date slot, giving null for a reference type or the zeroed value
        // for a value type.
        return new List<IEvent>
        {
            new IssueRepeatedV3(issueRepeatedV1, issueId, cycleId, 0, cycleOccurenceId, issueRepeatedV1.TargetState, default),
        };
    }

    /// <summary>
    /// The second repeated shape already holds occurrence number, occurrence id and due date, and
    /// all three pass through.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueRepeatedV2 issueRepeatedV2)
    {
        var issueId = issueRepeatedV2.IssueId;
        var cycleId = issueRepeatedV2.CycleId;
        var cycleOccurenceId = issueRepeatedV2.CycleOccurenceId;
        return new List<IEvent>
        {
            new IssueRepeatedV3(issueRepeatedV2, issueId, cycleId, issueRepeatedV2.CycleOccurenceNumber, cycleOccurenceId, issueRepeatedV2.TargetState, issueRepeatedV2.DueDate),
        };
    }

    /// <summary>
    /// Repetition-ignored: every occurrence field copies across, and the new shape differs only in
    /// type.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueRepetitionIgnoredV1 issueRepetitionIgnoredV1)
    {
        var issueId = issueRepetitionIgnoredV1.IssueId;
        return new List<IEvent>
        {
            new IssueRepetitionIgnoredV2(issueId,
                issueRepetitionIgnoredV1.CycleId,
                issueRepetitionIgnoredV1.CycleOccurrenceNumber,
                issueRepetitionIgnoredV1.CycleOccurrenceId,
                issueRepetitionIgnoredV1.CycleOccurrenceDate,
                issueRepetitionIgnoredV1),
        };
    }

    /// <summary>
    /// Delegation reverted: the second shape has two assignee slots, and AssigneeId fills both;
    /// issue, collaborator and state copy across.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueDelegationRevertedV1 issueDelegationRevertedV1)
    {
        return new List<IEvent>
        {
            new IssueDelegationRevertedV2(issueDelegationRevertedV1.IssueId,
                issueDelegationRevertedV1.CollaboratorId,
                issueDelegationRevertedV1.AssigneeId,
                issueDelegationRevertedV1.AssigneeId,
                issueDelegationRevertedV1.State,
                issueDelegationRevertedV1),
        };
    }

    /// <summary>
    /// The first resolved shape holds no state, so Completed is assumed.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueResolvedV1 issueResolvedV1)
    {
        // false fills the added flag, and the event's own OccuredAt stands in for the resolution
        // time.
        return new List<IEvent>
        {
            new IssueResolvedV4(issueResolvedV1.IssueId,
                                 issueResolvedV1.CollaboratorId,
                                 IssueState.Completed,
                                 false,
                                 ((DomainEvent)issueResolvedV1).OccuredAt,
                                 issueResolvedV1),
        };
    }

    /// <summary>
    /// The second resolved shape keeps its state but still uses OccuredAt as the resolution time.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueResolvedV2 issueResolvedV2)
    {
        return new List<IEvent>
        {
            new IssueResolvedV4(issueResolvedV2.IssueId,
                                 issueResolvedV2.CollaboratorId,
                                 issueResolvedV2.State,
                                 false,
                                 ((DomainEvent)issueResolvedV2).OccuredAt,
                                 issueResolvedV2),
        };
    }

    /// <summary>
    /// The third resolved shape records ResolvedAt itself, which is used in place of the event
    /// time.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueResolvedV3 issueResolvedV3)
    {
        return new List<IEvent>
        {
            new IssueResolvedV4(issueResolvedV3.IssueId,
                issueResolvedV3.CollaboratorId,
                issueResolvedV3.State,
                false,
                issueResolvedV3.ResolvedAt,
                issueResolvedV3),
        };
    }

    /// <summary>
    /// V1 never recorded a chosen requester, so it is null.
    /// </summary>
    /// <summary>
    /// V1 did not record the assignee; the inviting collaborator is taken as the assignee.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(RequesterInvitedV1 requesterInvited)
    {
        return new List<IEvent>
        {
            new RequesterInvitedV2(requesterInvited.IssueId,
                requesterInvited.CollaboratorId,
                requesterInvited.NewRequesterId,
                requesterInvited.CollaboratorId,
                requesterInvited),
        };
    }

    /// <summary>
    /// Reverted requester invitations keep issue and collaborator from the first shape.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(RequesterInvitationRevertedV1 requesterInvitationReverted)
    {
        return new List<IEvent>
        {
            new RequesterInvitationRevertedV2(requesterInvitationReverted.IssueId,
                requesterInvitationReverted.CollaboratorId,
                ChosenRequesterId: null,
                requesterInvitationReverted),
        };
    }

    /// <summary>
    /// Moved to review: the second shape adds a user, which is left empty.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueMovedToReviewV1 issueMovedToReviewV1)
    {
        // (string)null applies the explicit string-to-Id<User> conversion to a null string; the
        // string cast is what selects that conversion for the null literal.
        return new List<IEvent>
        {
            new IssueMovedToReviewV2(issueMovedToReviewV1.IssueId,
                issueMovedToReviewV1.CollaboratorId,
                (Id<User>)(string)null,
                issueMovedToReviewV1),
        };
    }

    /// <summary>
    /// The first invitation-attached shape splits into two events: the invitation itself and the
    /// pending assignee it named.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueAssigneeInvitationAttachedV1 assigneeInvitationAttached, IGenerateNextEventId eventIdGenerator)
    {
        // RequesterId fills both user slots and the state is Draft. The PendingAssigneeAttachedV1
        // carries AssigneeId, comes after the invitation in the list, and gets an id newly drawn
        // from the generator.
        return new List<IEvent>
        {
            new IssueAssigneeInvitationAttachedV4(assigneeInvitationAttached.IssueId, assigneeInvitationAttached.RequesterId, assigneeInvitationAttached.RequesterId, assigneeInvitationAttached.InvitationId, IssueState.Draft, assigneeInvitationAttached),
            new PendingAssigneeAttachedV1(assigneeInvitationAttached.IssueId, assigneeInvitationAttached.RequesterId, assigneeInvitationAttached.AssigneeId, assigneeInvitationAttached, eventIdGenerator.GetNextId(assigneeInvitationAttached)),
        };
    }

    /// <summary>
    /// The second invitation-attached shape also defaults to Draft but produces no pending-assignee
    /// event.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueAssigneeInvitationAttachedV2 assigneeInvitationAttached)
    {
        return new List<IEvent>
        {
            new IssueAssigneeInvitationAttachedV4(assigneeInvitationAttached.IssueId, assigneeInvitationAttached.RequesterId, assigneeInvitationAttached.RequesterId, assigneeInvitationAttached.InvitationId, IssueState.Draft, assigneeInvitationAttached),
        };
    }
    /// <summary>
    /// The third invitation-attached shape carries its own state, which replaces the Draft default.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueAssigneeInvitationAttachedV3 assigneeInvitationAttached)
    {
        return new List<IEvent>
        {
            new IssueAssigneeInvitationAttachedV4(assigneeInvitationAttached.IssueId, assigneeInvitationAttached.RequesterId, assigneeInvitationAttached.RequesterId, assigneeInvitationAttached.InvitationId, assigneeInvitationAttached.State, assigneeInvitationAttached),
        };
    }

    /// <summary>
    /// The first invitation-detached shape splits into the detachment and a pending-assignee
    /// detached event.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueAssigneeInvitationDetachedV1 assigneeInvitationDetached, IGenerateNextEventId eventIdGenerator)
    {
        // RequesterId fills two user slots of the pending-assignee event, and that second event
        // gets an id from the generator.
        return new List<IEvent>
        {
            new IssueAssigneeInvitationDetachedV2(assigneeInvitationDetached.IssueId, assigneeInvitationDetached.RequesterId, assigneeInvitationDetached.InvitationId, assigneeInvitationDetached),
            new PendingAssigneeDetachedV2(assigneeInvitationDetached.IssueId, assigneeInvitationDetached.RequesterId, assigneeInvitationDetached.RequesterId, assigneeInvitationDetached.PendingAssigneeId, assigneeInvitationDetached, eventIdGenerator.GetNextId(assigneeInvitationDetached)),
        };
    }

    /// <summary>
    /// Unlike the detached-invitation split above, no id is generated here: the new event reuses
    /// the old one's EventId, read through the DomainEvent cast.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(PendingAssigneeDetachedV1 pendingAssigneeDetached)
    {
        // RequesterId fills both requester slots, as in the split above.
        return new List<IEvent>
        {
            new PendingAssigneeDetachedV2(pendingAssigneeDetached.IssueId, pendingAssigneeDetached.RequesterId, pendingAssigneeDetached.RequesterId, pendingAssigneeDetached.PendingAssigneeId, pendingAssigneeDetached, ((DomainEvent)pendingAssigneeDetached).EventId),
        };
    }

    /// <summary>
    /// Assignee accepted: AssigneeId is passed twice, filling two user slots of the second shape,
    /// with requester and invitation copied.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(IssueAssigneeAcceptedV1 assigneeAccepted)
    {
        return new List<IEvent>
        {
            new IssueAssigneeAcceptedV2(assigneeAccepted.IssueId, assigneeAccepted.AssigneeId,
                assigneeAccepted.RequesterId, assigneeAccepted.AssigneeId,
                assigneeAccepted.InvitationId, assigneeAccepted),
        };
    }

    /// <summary>
    /// Decides by content whether a description change is really a removal.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(DescriptionChangedV1 descriptionChanged)
    {
        // Null, empty or whitespace-only text, such as "   ", becomes a TextDescriptionRemovedV1
        // carrying no text.
        if (string.IsNullOrWhiteSpace(descriptionChanged.Description))
        {
            return new[]
            {
                new TextDescriptionRemovedV1(descriptionChanged.IssueId,
                    descriptionChanged.CollaboratorId,
                    descriptionChanged),
            };
        }
        // The fully qualified TextContent is needed because the using alias at the top binds
        // TextContent to the comments type, not the issues type used here.
        return new[]
        {
            new TextDescriptionChangedV1(descriptionChanged.IssueId,
                descriptionChanged.CollaboratorId, new TaskManager.Domain.Issues.TextContent(descriptionChanged.Description),
                descriptionChanged),
        };
    }
}
