/*
 * The current archive event, which packs a whole issue, including its watchers and external links,
 * into one record. It implements IArchiveStream with StreamId derived from Id. The full
 * constructor assigns every property straight from its arguments. The shorter one fills the newer
 * fields with empty or false values and then copies the shared event properties from a source
 * event.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Issues.Events.IssueArchived;

// V4 => V5: Added support for issue emoji and title corrections
public class IssueArchivedV5 : DomainEvent, IArchiveStream
{
    public Id<Issue> Id { get; protected set; }
    /// <summary>
    /// This is read from Id.Value on every access, so it always matches Id.
    /// </summary>
    public string StreamId => Id.Value;
    public int Version { get; protected set; }
    
    public IReadOnlyCollection<Attachment> Attachments { get; protected set; }
    /// <summary>
    /// Aborted attachments are kept only as numeric ids, while the others are full Attachment
    /// values.
    /// </summary>
    public IReadOnlyCollection<long> AbortedAttachments { get; protected set; }
    public Id<User> IssueCreatorId { get; protected set; } 
    public DateTime IssueCreatedAt { get; protected set; }
    
    public IReadOnlyCollection<IssueState> StatesHistory { get; protected set; }
    public IssueState CurrentState { get; protected set; }
    /// <summary>
    /// These ids are nullable, so an archived issue may have no cycle, workgroup, section or
    /// assignee invitation.
    /// </summary>
    public Id<Cycle>? CycleId { get; protected set; }
    public Id<Workgroup>? WorkgroupId { get; protected set; }
    public Id<WorkgroupSection>? WorkgroupSectionId { get; protected set; }
    public Id<IssueAssigneeInvitation>? AssigneeInvitationId  { get; protected set; }
    
    public DateTime? ResolvedAt { get; protected set; }
    
    public IReadOnlyCollection<ArchivedIssueChecklistItemV1> ChecklistItems { get; protected set; }
    /// <summary>
    /// Keyed by user id, the dictionary holds at most one Reminder per user.
    /// </summary>
    public IReadOnlyDictionary<Id<User>, Reminder> Reminders { get; protected set; }
    public Delay Delay { get; protected set; }
    public DateOnly? DueDate { get; protected set; }
    public IReadOnlyCollection<DescriptionContent> DescriptionContents { get; protected set; }
    public string Title { get; protected set; }
    /// <summary>
    /// Both flags default to false when the shorter constructor is used.
    /// </summary>
    public bool TitleCorrectionAvailable { get; protected set; }
    public bool HasEmoji { get; protected set; }

    public Id<User> RequesterId { get; protected set; } 
    public Id<User> AssigneeId { get; protected set; } 
    public DateTime? AcknowledgedCycleOccurenceDate { get; protected set; }

    public DateTime? DescriptionLastEditDate { get; protected set; }
    public bool IsDeleted { get; protected set; }
    public IReadOnlyCollection<string> PerformedCycleOccurrences { get; protected set; }
    public Id<Project>? ProjectId { get; protected set; }
    public IssueLockData IssueLock { get; protected set; }
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }
    public IReadOnlyCollection<ArchivedIssueCommentV2> Comments { get; protected set; }
    /// <summary>
    /// Watchers and external links are the collections this shape holds beyond the comment-based
    /// snapshots of IssueArchivedV4, and the shorter constructor sets both to empty.
    /// </summary>
    public IReadOnlyCollection<ArchivedIssueWatcherV1> Watchers { get; protected set; }
    public IReadOnlyCollection<ArchivedIssueExternalLinkV1> ExternalLinks { get; protected set; }

    protected IssueArchivedV5() { }

    /// <summary>
    /// This takes the same arguments as the full constructor up to comments, plus a source event,
    /// and chains with fixed trailing values. The trailing values are empty watchers, false for
    /// titleCorrectionAvailable, empty external links and false for hasEmoji. For example, an issue
    /// archived through this path always has Watchers.Count == 0 and HasEmoji == false, whatever
    /// the issue held.
    /// </summary>
    public IssueArchivedV5(
        Id<Issue> issueId,
        int version, 
        DateTime issueCreatedAt,
        IReadOnlyCollection<Attachment> attachments,
        IReadOnlyCollection<long> abortedAttachments,
        Id<User> issueCreatorId,
        IReadOnlyCollection<IssueState> statesHistory, 
        IssueState currentState,
        Id<Cycle>? cycleId,
        Id<User> assigneeId,
        Id<User> requesterId,
        Id<Project>? projectId,
        string title,
        IReadOnlyCollection<DescriptionContent> descriptionContents,
        DateOnly? dueDate,
        Delay delay,
        IReadOnlyDictionary<Id<User>, Reminder> reminders, 
        IReadOnlyCollection<ArchivedIssueChecklistItemV1> checklistItems,
        DateTime? resolvedAt, 
        Id<IssueAssigneeInvitation>? assigneeInvitationId,
        Id<Workgroup>? workgroupId,
        Id<WorkgroupSection>? workgroupSectionId,
        DateTime? acknowledgedCycleOccurenceDate,
        DateTime? descriptionLastEditDate,
        bool isDeleted,
        IReadOnlyCollection<string> performedCycleOccurrences,
        IssueLockData issueLock,
        IReadOnlyCollection<ProjectIssueLock> alreadyDisposedLocks,
        IReadOnlyCollection<ArchivedIssueCommentV2> comments,
        IDomainEvent sourceEvent) : 
        this(issueId, version, issueCreatedAt, attachments, abortedAttachments, issueCreatorId, statesHistory, currentState, 
            cycleId, assigneeId, requesterId, projectId, title, descriptionContents, dueDate, delay, reminders, 
            checklistItems, resolvedAt, assigneeInvitationId, workgroupId, 
            workgroupSectionId, acknowledgedCycleOccurenceDate, descriptionLastEditDate, isDeleted, 
            performedCycleOccurrences, issueLock, alreadyDisposedLocks, comments, [], false, [], false)
    {
        // This runs only after the chained constructor has assigned every field, so the copy from
        // sourceEvent adds the shared event properties on top of a fully built snapshot.
        CloneCommonProperties(sourceEvent);
    }
    /// <summary>
    /// This constructor assigns all properties directly, with no validation or copying of the
    /// collections passed in. Its parameter order differs from the property order: assigneeId comes
    /// before requesterId, and titleCorrectionAvailable sits between watchers and externalLinks.
    /// Named arguments are therefore the safer way to call it.
    /// </summary>
    public IssueArchivedV5(
        Id<Issue> issueId,
        int version, 
        DateTime issueCreatedAt,
        IReadOnlyCollection<Attachment> attachments,
        IReadOnlyCollection<long> abortedAttachments,
        Id<User> issueCreatorId,
        IReadOnlyCollection<IssueState> statesHistory, 
        IssueState currentState,
        Id<Cycle>? cycleId,
        Id<User> assigneeId,
        Id<User> requesterId,
        Id<Project>? projectId,
        string title,
        IReadOnlyCollection<DescriptionContent> descriptionContents,
        DateOnly? dueDate,
        Delay delay,
        IReadOnlyDictionary<Id<User>, Reminder> reminders, 
        IReadOnlyCollection<ArchivedIssueChecklistItemV1> checklistItems,
        DateTime? resolvedAt, 
        Id<IssueAssigneeInvitation>? assigneeInvitationId,
        Id<Workgroup>? workgroupId,
        Id<WorkgroupSection>? workgroupSectionId,
        DateTime? acknowledgedCycleOccurenceDate,
        DateTime? descriptionLastEditDate,
        bool isDeleted,
        IReadOnlyCollection<string> performedCycleOccurrences,
        IssueLockData issueLock,
        IReadOnlyCollection<ProjectIssueLock> alreadyDisposedLocks,
        IReadOnlyCollection<ArchivedIssueCommentV2> comments,
        IReadOnlyCollection<ArchivedIssueWatcherV1> watchers,
        bool titleCorrectionAvailable, 
        IReadOnlyCollection<ArchivedIssueExternalLinkV1> externalLinks,
        bool hasEmoji)
    {
        // Id is set here, and StreamId reads from it on every access, so StreamId needs no
        // assignment of its own.
        Id = issueId;
        IssueCreatedAt = issueCreatedAt;
        Version = version;
        Attachments = attachments;
        AbortedAttachments = abortedAttachments;
        IssueCreatorId = issueCreatorId;
        StatesHistory = statesHistory;
        CurrentState = currentState;
        CycleId = cycleId;
        AssigneeId = assigneeId;
        RequesterId = requesterId;
        Title = title;
        TitleCorrectionAvailable = titleCorrectionAvailable;
        HasEmoji = hasEmoji;
        DescriptionContents = descriptionContents;
        DueDate = dueDate;
        Delay = delay;
        Reminders = reminders;
        ChecklistItems = checklistItems;
        ResolvedAt = resolvedAt;
        AssigneeInvitationId = assigneeInvitationId;
        WorkgroupId = workgroupId;
        WorkgroupSectionId = workgroupSectionId;
        AcknowledgedCycleOccurenceDate = acknowledgedCycleOccurenceDate;
        DescriptionLastEditDate = descriptionLastEditDate;
        IsDeleted = isDeleted;
        PerformedCycleOccurrences = performedCycleOccurrences;
        ProjectId = projectId;
        IssueLock = issueLock;
        AlreadyDisposedLocks = alreadyDisposedLocks;
        Comments = comments;
        // These are the only two collections the shorter constructor replaces with empty ones, so
        // callers that need real watchers or links must use this constructor.
        Watchers = watchers;
        ExternalLinks = externalLinks;
    }
}
