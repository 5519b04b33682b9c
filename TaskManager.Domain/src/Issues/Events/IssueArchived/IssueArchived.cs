/*
 * Defines the snapshot recorded when an issue is archived: IssueArchivedV1 is a domain event
 * carrying the issue's whole state, and the small ArchivedIssue… classes hold nested records such
 * as checklist items, comments with their reactions, mentions, watchers and external links. Every
 * type here has a public constructor that assigns each argument to the matching property, plus a
 * protected parameterless constructor that leaves properties at their defaults. All setters are
 * protected, so after construction values can change only from inside the class or a subclass.
 * Nested data is held by reference: comments hold reaction lists, and the event holds
 * checklist-item and comment lists.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Issues.Events.IssueArchived;

/// <summary>
/// One checklist item as it stood in the snapshot; IsDeleted travels with the item, so a snapshot
/// can hold items marked deleted next to live ones.
/// </summary>
public class ArchivedIssueChecklistItemV1
{
    public Id<User> CreatorUserId { get; protected set; }
    public Id<ChecklistItem> Id { get; protected set; }
    /// <summary>
    /// The null! initializer only silences the nullable check; when the protected constructor is
    /// used, Title stays null until something assigns it.
    /// </summary>
    public string Title { get; protected set; } = null!;
    public bool IsChecked { get; protected set; }
    public int SortOrder { get; protected set; }
    public bool IsDeleted { get; protected set; }

    /// <summary>
    /// Leaves every property at its default (null references, default ids, zero numbers, false
    /// flags); only subclasses or reflection-based creation can reach it.
    /// </summary>
    protected ArchivedIssueChecklistItemV1()
    {
    }

    /// <summary>
    /// Copies the arguments one to one with no checks, so a null title or a negative sort order is
    /// stored exactly as given.
    /// </summary>
    public ArchivedIssueChecklistItemV1(Id<User> creatorUserId, Id<ChecklistItem> id, string title, bool isChecked,
        int sortOrder, bool isDeleted)
    {
        CreatorUserId = creatorUserId;
        Id = id;
        Title = title;
        IsChecked = isChecked;
        SortOrder = sortOrder;
        IsDeleted = isDeleted;
    }
}

/// <summary>
/// A single user's reaction on an archived comment, reached through the Reactions list of
/// ArchivedIssueCommentV1 or ArchivedIssueCommentV2.
/// </summary>
public class ArchivedIssueCommentReactionV1
{
    public Id<User> UserId { get; protected set; }
    public ReactionType Reaction { get; protected set; } = null!;

    protected ArchivedIssueCommentReactionV1()
    {
    }

    public ArchivedIssueCommentReactionV1(Id<User> userId, ReactionType reaction)
    {
        UserId = userId;
        Reaction = reaction;
    }
}

public class ArchivedIssueCommentV1
{
    public Id<Comment> Id { get; protected set; }
    public Id<User> AuthorUserId { get; protected set; }
    /// <summary>
    /// The collection passed to the constructor is assigned as the same instance; an empty
    /// collection means a comment with no reactions.
    /// </summary>
    public IReadOnlyCollection<ArchivedIssueCommentReactionV1> Reactions { get; protected set; } = null!;

    protected ArchivedIssueCommentV1()
    {
    }

    public ArchivedIssueCommentV1(Id<Comment> id, Id<User> authorUserId,
        IReadOnlyCollection<ArchivedIssueCommentReactionV1> reactions)
    {
        Id = id;
        AuthorUserId = authorUserId;
        Reactions = reactions;
    }
}

public class ArchivedCommentMentionV1
{
    public string MentionedText { get; protected set; } = null!;
    public CommentMentionType MentionedType { get; protected set; } = null!;
    public string MentionedId { get; protected set; } = null!;

    protected ArchivedCommentMentionV1()
    {
    }

    public ArchivedCommentMentionV1(string mentionedText, CommentMentionType mentionedType,
        string mentionedId)
    {
        MentionedText = mentionedText;
        MentionedType = mentionedType;
        MentionedId = mentionedId;
    }
}

/// <summary>
/// Extends the V1 comment shape with Mentions and AttachmentIds; V1 and V2 are unrelated classes
/// with no inheritance, so code handling both must treat them separately.
/// </summary>
public class ArchivedIssueCommentV2
{
    public Id<Comment> Id { get; protected set; }
    public Id<User> AuthorUserId { get; protected set; }
    public IReadOnlyCollection<ArchivedIssueCommentReactionV1> Reactions { get; protected set; } = null!;
    public IReadOnlyCollection<ArchivedCommentMentionV1> Mentions { get; protected set; } = null!;
    /// <summary>
    /// Attachment ids are plain long values, unlike the typed Id wrappers used for comment and user
    /// ids.
    /// </summary>
    public IReadOnlyCollection<long> AttachmentIds { get; protected set; } = null!;

    protected ArchivedIssueCommentV2()
    {
    }

    public ArchivedIssueCommentV2(Id<Comment> id, Id<User> authorUserId,
        IReadOnlyCollection<ArchivedIssueCommentReactionV1> reactions,
        IReadOnlyCollection<ArchivedCommentMentionV1> mentions, IReadOnlyCollection<long> attachmentIds)
    {
        Id = id;
        AuthorUserId = authorUserId;
        Reactions = reactions;
        Mentions = mentions;
        AttachmentIds = attachmentIds;
    }
}

public class ArchivedIssueWatcherV1
{
    public Id<User> WatcherUserId { get; protected set; }
    public DateTime AddedAt { get; protected set; }

    protected ArchivedIssueWatcherV1()
    {
    }

    public ArchivedIssueWatcherV1(Id<User> watcherUserId, DateTime addedAt)
    {
        WatcherUserId = watcherUserId;
        AddedAt = addedAt;
    }
}

/// <summary>
/// The link's own Id is a plain long, while its creator is a typed user id; the constructor stores
/// both without checks.
/// </summary>
public class ArchivedIssueExternalLinkV1
{
    public long Id { get; protected set; }
    public ExternalLinkType Type { get; protected set; }
    public string Url { get; protected set; } = null!;
    public string ExternalId { get; protected set; } = null!;
    public Id<User> CreatedByUserId { get; protected set; }
    public DateTime CreatedAt { get; protected set; }

    protected ArchivedIssueExternalLinkV1()
    {
    }

    public ArchivedIssueExternalLinkV1(long id, ExternalLinkType type, string url, string externalId,
        Id<User> createdByUserId, DateTime createdAt)
    {
        Id = id;
        Type = type;
        Url = url;
        ExternalId = externalId;
        CreatedByUserId = createdByUserId;
        CreatedAt = createdAt;
    }
}

/// <summary>
/// Event holding the issue's complete state at archive time; the attribute directs new code to
/// IssueArchivedV2. StreamId for IArchiveStream is computed from Id rather than stored.
/// </summary>
[Obsolete("Use IssueArchivedV2 instead")]
public class IssueArchivedV1 : DomainEvent, IArchiveStream
{
    public Id<Issue> Id { get; protected set; }
    /// <summary>
    /// Read from Id.Value on every access, so it always matches the issue id and has no setter to
    /// keep in step.
    /// </summary>
    public string StreamId => Id.Value;
    public int Version { get; protected set; }
    public IReadOnlyCollection<Attachment> Attachments { get; protected set; } = null!;
    /// <summary>
    /// Aborted attachments are kept as bare long ids, while Attachments holds full Attachment
    /// objects.
    /// </summary>
    public IReadOnlyCollection<long> AbortedAttachments { get; protected set; } = null!;
    public Id<User> IssueCreatorId { get; protected set; }
    public IReadOnlyCollection<IssueState> StatesHistory { get; protected set; } = null!;
    public IssueState CurrentState { get; protected set; }
    public Id<Cycles.Cycle>? CycleId { get; protected set; }
    public Id<Workgroups.Workgroup>? WorkgroupId { get; protected set; }
    public Id<IssueAssigneeInvitation>? AssigneeInvitationId { get; protected set; }
    public DateTime? ResolvedAt { get; protected set; }
    public IReadOnlyCollection<ArchivedIssueChecklistItemV1> ChecklistItems { get; protected set; } = null!;
    /// <summary>
    /// Keyed by user id, so the snapshot holds at most one Reminder per user because dictionary
    /// keys are unique.
    /// </summary>
    public IReadOnlyDictionary<Id<User>, Reminder> Reminders { get; protected set; } = null!;
    public Delay? Delay { get; protected set; }
    public Common.Types.DateOnly? DueDate { get; protected set; }
    public IReadOnlyCollection<DescriptionContent> DescriptionContents { get; protected set; } = null!;
    public string Title { get; protected set; } = null!;
    public Id<User> RequesterId { get; protected set; }
    public Id<User>? PendingAssigneeId { get; protected set; }
    public Id<User> AssigneeId { get; protected set; }
    public DateTime? AcknowledgedCycleOccurenceDate { get; protected set; }
    public DateTime? DescriptionLastEditDate { get; protected set; }
    public bool IsDeleted { get; protected set; }
    public IReadOnlyCollection<string> PerformedCycleOccurrences { get; protected set; } = null!;
    public Id<Project>? ProjectId { get; protected set; }
    public IssueLockData? IssueLock { get; protected set; }
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; } = null!;
    /// <summary>
    /// Uses the V1 comment shape, so mentions and attachment ids that ArchivedIssueCommentV2 can
    /// hold have no place in this event.
    /// </summary>
    public IReadOnlyCollection<ArchivedIssueCommentV1> Comments { get; protected set; } = null!;
    public DateTime IssueCreatedAt { get; protected set; }
    
    protected IssueArchivedV1()
    {
    }

    /// <summary>
    /// Parameter order differs from property order (assigneeId comes before requesterId, projectId
    /// sits after pendingAssigneeId), so positional callers must follow this list; every argument
    /// is assigned directly with no validation.
    /// </summary>
    public IssueArchivedV1(Id<Issue> issueId, int version, DateTime issueCreatedAt,
        IReadOnlyCollection<Attachment> attachments,
        IReadOnlyCollection<long> abortedAttachments,
        Id<User> issueCreatorId,
        IReadOnlyCollection<IssueState> statesHistory,
        IssueState currentState,
        Id<Cycles.Cycle>? cycleId,
        Id<User> assigneeId,
        Id<User> requesterId,
        Id<User>? pendingAssigneeId,
        Id<Project>? projectId,
        string title,
        IReadOnlyCollection<DescriptionContent> descriptionContents,
        Common.Types.DateOnly? dueDate,
        IReadOnlyDictionary<Id<User>, Reminder> reminders,
        IReadOnlyCollection<ArchivedIssueChecklistItemV1> checklistItems,
        DateTime? resolvedAt,
        Id<IssueAssigneeInvitation>? assigneeInvitationId,
        Id<Workgroups.Workgroup>? workgroupId,
        DateTime? acknowledgedCycleOccurenceDate,
        DateTime? descriptionLastEditDate,
        bool isDeleted,
        IReadOnlyCollection<string> performedCycleOccurrences,
        IssueLockData? issueLock,
        IReadOnlyCollection<ProjectIssueLock> alreadyDisposedLocks,
        IReadOnlyCollection<ArchivedIssueCommentV1> comments)
    {
        // Setting Id also fixes StreamId, which is derived from it.
        Id = issueId;
        Version = version;
        IssueCreatedAt = issueCreatedAt;
        Attachments = attachments;
        AbortedAttachments = abortedAttachments;
        IssueCreatorId = issueCreatorId;
        StatesHistory = statesHistory;
        CurrentState = currentState;
        CycleId = cycleId;
        AssigneeId = assigneeId;
        RequesterId = requesterId;
        PendingAssigneeId = pendingAssigneeId;
        Title = title;
        DescriptionContents = descriptionContents;
        DueDate = dueDate;
        Reminders = reminders;
        ChecklistItems = checklistItems;
        ResolvedAt = resolvedAt;
        AssigneeInvitationId = assigneeInvitationId;
        WorkgroupId = workgroupId;
        AcknowledgedCycleOccurenceDate = acknowledgedCycleOccurenceDate;
        DescriptionLastEditDate = descriptionLastEditDate;
        IsDeleted = isDeleted;
        PerformedCycleOccurrences = performedCycleOccurrences;
        ProjectId = projectId;
        IssueLock = issueLock;
        AlreadyDisposedLocks = alreadyDisposedLocks;
        Comments = comments;
    }
}
