/*
 * An obsolete archive event that packs a whole issue into one record. It holds identity and stream
 * version, attachments, state history, cycle, workgroup and project links, checklist, reminders,
 * delay, due date, description, people, locks and comments. It implements IArchiveStream, and
 * StreamId is computed from Id rather than stored. With only a protected parameterless
 * constructor, each property keeps its default unless a subclass or reflection fills it.
 */
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Common.Types;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Workgroups;
using TaskManager.Common;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Issues.Events.IssueArchived;

[Obsolete]
public class IssueArchivedV2 : DomainEvent, IArchiveStream
{
    public Id<Issue> Id { get; protected set; }
    /// <summary>
    /// This is recomputed from Id.Value on every read, so it always matches Id and never needs its
    /// own setter.
    /// </summary>
    public string StreamId => Id.Value;
    public int Version { get; protected set; }
    
    public IReadOnlyCollection<Attachment> Attachments { get; protected set; }
    /// <summary>
    /// Attachments are full Attachment values, while aborted ones are kept only as numeric ids.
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
    /// The dictionary is keyed by user id, so the snapshot holds at most one Reminder per user.
    /// </summary>
    public IReadOnlyDictionary<Id<User>, Reminder> Reminders { get; protected set; }
    public Delay Delay { get; protected set; }
    public DateOnly? DueDate { get; protected set; }
    public IReadOnlyCollection<DescriptionContent> DescriptionContents { get; protected set; }
    public string Title { get; protected set; }
    
    public Id<User> RequesterId { get; protected set; } 
    /// <summary>
    /// This property carries its own Obsolete mark besides the class-level one, and unlike
    /// RequesterId and AssigneeId it is nullable.
    /// </summary>
    [Obsolete]
    public Id<User>? PendingAssigneeId { get; protected set; }
    public Id<User> AssigneeId { get; protected set; } 
    public DateTime? AcknowledgedCycleOccurenceDate { get; protected set; }

    public DateTime? DescriptionLastEditDate { get; protected set; }
    public bool IsDeleted { get; protected set; }
    public IReadOnlyCollection<string> PerformedCycleOccurrences { get; protected set; }
    public Id<Project>? ProjectId { get; protected set; }
    public IssueLockData IssueLock { get; protected set; }
    /// <summary>
    /// These are kept alongside the current IssueLock data, so the snapshot records both the active
    /// lock and the locks already disposed.
    /// </summary>
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }
    public IReadOnlyCollection<ArchivedIssueCommentV1> Comments { get; protected set; }

    protected IssueArchivedV2() { }
}
