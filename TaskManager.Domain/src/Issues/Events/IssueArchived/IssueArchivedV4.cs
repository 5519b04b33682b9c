/*
 * An obsolete archive event that captures a full issue snapshot in one record. It implements
 * IArchiveStream with StreamId computed from Id, and it exposes only a protected parameterless
 * constructor. Its properties therefore stay at their defaults unless a subclass or reflection
 * assigns them.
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

// V3 => V4: Comments stored as ArchivedIssueCommentV2
[Obsolete]
public class IssueArchivedV4 : DomainEvent, IArchiveStream
{
    public Id<Issue> Id { get; protected set; }
    /// <summary>
    /// This is evaluated from Id.Value on each access, so it always follows Id and needs no
    /// separate storage.
    /// </summary>
    public string StreamId => Id.Value;
    public int Version { get; protected set; }
    
    public IReadOnlyCollection<Attachment> Attachments { get; protected set; }
    /// <summary>
    /// Aborted attachments are recorded only by numeric id.
    /// </summary>
    public IReadOnlyCollection<long> AbortedAttachments { get; protected set; }
    public Id<User> IssueCreatorId { get; protected set; } 
    public DateTime IssueCreatedAt { get; protected set; }
    
    public IReadOnlyCollection<IssueState> StatesHistory { get; protected set; }
    public IssueState CurrentState { get; protected set; }
    /// <summary>
    /// These ids are nullable, so the snapshot allows no cycle, workgroup, section or assignee
    /// invitation.
    /// </summary>
    public Id<Cycle>? CycleId { get; protected set; }
    public Id<Workgroup>? WorkgroupId { get; protected set; }
    public Id<WorkgroupSection>? WorkgroupSectionId { get; protected set; }
    public Id<IssueAssigneeInvitation>? AssigneeInvitationId  { get; protected set; }
    
    public DateTime? ResolvedAt { get; protected set; }
    
    public IReadOnlyCollection<ArchivedIssueChecklistItemV1> ChecklistItems { get; protected set; }
    /// <summary>
    /// The dictionary keys are user ids, so the snapshot holds at most one Reminder per user.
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
    /// This is nullable, so the issue may be outside any project.
    /// </summary>
    public Id<Project>? ProjectId { get; protected set; }
    public IssueLockData IssueLock { get; protected set; }
    /// <summary>
    /// These are kept next to IssueLock, so the active lock data and the disposed locks are stored
    /// apart.
    /// </summary>
    public IReadOnlyCollection<ProjectIssueLock> AlreadyDisposedLocks { get; protected set; }
    public IReadOnlyCollection<ArchivedIssueCommentV2> Comments { get; protected set; }

    protected IssueArchivedV4() { }
}
