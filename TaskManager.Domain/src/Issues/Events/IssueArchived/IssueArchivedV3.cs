/*
 * An obsolete archive event that captures a full issue snapshot in a single record, with the same
 * field set as IssueArchivedV2. It implements IArchiveStream, and StreamId is derived from Id
 * instead of being stored. Only the protected parameterless constructor exists, so the properties
 * keep their defaults unless a subclass or reflection sets them.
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

// V2 => V3: Removed PendingAssigneeId
[Obsolete]
public class IssueArchivedV3 : DomainEvent, IArchiveStream
{
    public Id<Issue> Id { get; protected set; }
    /// <summary>
    /// This is an expression-bodied property, so it is read from Id.Value each time and can never
    /// disagree with Id.
    /// </summary>
    public string StreamId => Id.Value;
    public int Version { get; protected set; }
    
    public IReadOnlyCollection<Attachment> Attachments { get; protected set; }
    /// <summary>
    /// Aborted attachments appear only as numeric ids, not as Attachment values.
    /// </summary>
    public IReadOnlyCollection<long> AbortedAttachments { get; protected set; }
    public Id<User> IssueCreatorId { get; protected set; } 
    public DateTime IssueCreatedAt { get; protected set; }
    
    public IReadOnlyCollection<IssueState> StatesHistory { get; protected set; }
    public IssueState CurrentState { get; protected set; }
    /// <summary>
    /// These ids are nullable, so an archived issue may lack a cycle, workgroup, section or
    /// assignee invitation.
    /// </summary>
    public Id<Cycle>? CycleId { get; protected set; }
    public Id<Workgroup>? WorkgroupId { get; protected set; }
    public Id<WorkgroupSection>? WorkgroupSectionId { get; protected set; }
    public Id<IssueAssigneeInvitation>? AssigneeInvitationId  { get; protected set; }
    
    public DateTime? ResolvedAt { get; protected set; }
    
    public IReadOnlyCollection<ArchivedIssueChecklistItemV1> ChecklistItems { get; protected set; }
    /// <summary>
    /// Keying by user id limits the snapshot to one Reminder per user.
    /// </summary>
    public IReadOnlyDictionary<Id<User>, Reminder> Reminders { get; protected set; }
    public Delay Delay { get; protected set; }
    public DateOnly? DueDate { get; protected set; }
    public IReadOnlyCollection<DescriptionContent> DescriptionContents { get; protected set; }
    public string Title { get; protected set; }

    public Id<User> RequesterId { get; protected set; } 
    public Id<User> AssigneeId { get; protected set; } 
    public DateTime? AcknowledgedCycleOccurenceDate { get; protected set; }

    public DateTime? DescriptionLastEditDate { get; protected set; }
    public bool IsDeleted { get; protected set; }
    public IReadOnlyCollection<string> PerformedCycleOccurrences { get; protected set; }
    /// <summary>
    /// This is nullable, so the archived issue may belong to no project.
    /// </summary>
    public Id<Project>? ProjectId { get; protected set; }
    public IssueLockData IssueLock { get; protected set; }
    /// <summary>
    /// These sit next to IssueLock, so the record keeps the live lock data and the locks already
    /// disposed separately.
    /// </summary>
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }
    public IReadOnlyCollection<ArchivedIssueCommentV1> Comments { get; protected set; }

    protected IssueArchivedV3() { }
}
