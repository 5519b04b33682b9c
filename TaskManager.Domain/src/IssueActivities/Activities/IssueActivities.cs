/*
 * Defines one class per kind of issue activity; each reports a fixed ActivityType and carries its
 * own activity Id and the IssueId. Every class except IssueActivatedAfterDelayActivity also
 * implements IUserTriggeredIssueActivity and records the acting user in EditorUserId. Public
 * constructors copy their arguments into properties with private setters. Only two of them
 * transform input on the way in: CommentCreatedActivity copies its contents into a read-only
 * array, and DueDateSetActivity converts the project's DateOnly values to DateTime.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.IssueActivities.Activities;

public sealed class CommentCreatedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    /// <summary>
    /// ActivityType is expression-bodied rather than stored, so the value is fixed per class and
    /// cannot drift from the concrete type, whatever state the instance holds.
    /// </summary>
    public ActivityType ActivityType => ActivityType.CommentCreated;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Comment> CommentId { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    /// <summary>
    /// Filled from the constructor's ownerUserId parameter; the names differ, so match by position
    /// when calling.
    /// </summary>
    public Id<User> IssueOwnerId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public IReadOnlyCollection<CommentContent> Contents { get; private set; }
    /// <summary>
    /// Nullable, so a created comment can carry no attachment; the constructor passes it through
    /// without checks.
    /// </summary>
    public long? AttachmentId { get; private set; }

    /// <summary>
    /// Private and sets nothing, so an instance made this way keeps default values; only code
    /// inside the class or reflection can call it or reach the private setters.
    /// </summary>
    CommentCreatedActivity()
    {
    }

    public CommentCreatedActivity(Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> ownerUserId,
        Id<User> editorUserId,
        Id<Comment> commentId,
        long? attachmentId,
        IEnumerable<CommentContent> contents)
    {
        Id = id;
        IssueId = issueId;
        IssueOwnerId = ownerUserId;
        EditorUserId = editorUserId;
        CommentId = commentId;
        AttachmentId = attachmentId;
        // ToArray enumerates the sequence once and copies it, so later changes to the caller's
        // collection are not seen through Contents. The read-only wrapper keeps users of the
        // property from replacing elements. An empty sequence gives an empty collection, and a
        // null one makes ToArray throw before the property is set.
        Contents = contents.ToArray().AsReadOnly();
    }
}

public sealed class CommentTextChangedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.CommentTextChanged;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<Comment> CommentId { get; private set; }
    /// <summary>
    /// Holds only the text passed in; no earlier text is kept on this activity.
    /// </summary>
    public string Text { get; private set; }

    CommentTextChangedActivity()
    {
    }

    public CommentTextChangedActivity(Id<IIssueActivity> id, Id<Issue> issueId,
        Id<User> editorUserId, Id<Comment> commentId, string text)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        Text = text;
        CommentId = commentId;
    }
}

public sealed class CommentTranscriptionChangedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.CommentTranscriptionChanged;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<Comment> CommentId { get; private set; }
    public string Text { get; private set; }
    /// <summary>
    /// Nullable and stored as given, with no range check, so callers decide what scale it uses and
    /// whether it is present.
    /// </summary>
    public double? Confidence { get; private set; }

    CommentTranscriptionChangedActivity()
    {
    }

    public CommentTranscriptionChangedActivity(Id<IIssueActivity> id,
        Id<Issue> issueId,
        Id<User> editorUserId,
        Id<Comment> commentId,
        string text,
        double? confidence)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        Text = text;
        Confidence = confidence;
        CommentId = commentId;
    }
}

public sealed class CommentRemovedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.CommentRemoved;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<Comment> CommentId { get; private set; }

    CommentRemovedActivity()
    {
    }

    public CommentRemovedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId, Id<Comment> commentId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        CommentId = commentId;
    }
}

public sealed class AttachmentAddedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.AttachmentAdded;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    /// <summary>
    /// Unlike AttachmentRemovedActivity, the added activity also records the issue owner alongside
    /// the editor.
    /// </summary>
    public Id<User> IssueOwnerUserId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    /// <summary>
    /// A plain long here, while CommentCreatedActivity keeps its attachment id as a nullable long.
    /// </summary>
    public long AttachmentId { get; private set; }
    public string Name { get; private set; }
    /// <summary>
    /// Captured when the activity is built; later thumbnail changes are not reflected here.
    /// </summary>
    public bool IsThumbnailAvailable { get; private set; }

    AttachmentAddedActivity()
    {
    }

    public AttachmentAddedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> issueOwnerUserId,
        Id<User> editorUserId, long attachmentId, string name, bool isThumbnailAvailable)
    {
        Id = id;
        IssueId = issueId;
        IssueOwnerUserId = issueOwnerUserId;
        EditorUserId = editorUserId;
        AttachmentId = attachmentId;
        Name = name;
        IsThumbnailAvailable = isThumbnailAvailable;
    }
}

public sealed class AttachmentRemovedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.AttachmentRemoved;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public long AttachmentId { get; private set; }
    /// <summary>
    /// The name is stored together with the id, so the activity still carries the name as it was
    /// when the attachment was removed.
    /// </summary>
    public string Name { get; private set; }

    AttachmentRemovedActivity()
    {
    }

    public AttachmentRemovedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId,
        long attachmentId, string name)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        AttachmentId = attachmentId;
        Name = name;
    }
}

public sealed class ChecklistItemCheckedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.ChecklistItemChecked;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<ChecklistItem> ChecklistItemId { get; private set; }
    /// <summary>
    /// Title is copied at the time the item is checked, so renaming the item later does not change
    /// this record.
    /// </summary>
    public string Title { get; private set; }

    ChecklistItemCheckedActivity()
    {
    }

    public ChecklistItemCheckedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId,
        Id<ChecklistItem> checklistItemId, string title)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        ChecklistItemId = checklistItemId;
        Title = title;
    }
}

public sealed class DueDateSetActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.DueDateSet;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    /// <summary>
    /// Stored as DateTime even though the constructor takes the project's DateOnly type, aliased at
    /// the top of the file, not System.DateOnly.
    /// </summary>
    public DateTime DueDate { get; private set; }
    public DateTime? PreviousDueDate { get; private set; }

    DueDateSetActivity()
    {
    }

    public DueDateSetActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId, DateOnly dueDate,
        DateOnly? previousDueDate)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        DueDate = dueDate.ToDateTime();
        // The null-conditional call maps a missing previous date to null. With previousDueDate
        // null, PreviousDueDate stays null and ToDateTime is not called.
        PreviousDueDate = previousDueDate?.ToDateTime();
    }
}

public sealed class DueDateRemovedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.DueDateRemoved;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    DueDateRemovedActivity()
    {
    }

    public DueDateRemovedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}

public sealed class CycleRemovedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.CycleRemoved;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    CycleRemovedActivity()
    {
    }

    public CycleRemovedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}

/// <summary>
/// The only activity here without an editor: it implements IIssueActivity alone and carries just
/// its Id and IssueId.
/// </summary>
public sealed class IssueActivatedAfterDelayActivity : IIssueActivity
{
    public ActivityType ActivityType => ActivityType.IssueActivatedAfterDelay;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }

    IssueActivatedAfterDelayActivity()
    {
    }

    public IssueActivatedAfterDelayActivity(Id<IIssueActivity> id, Id<Issue> issueId)
    {
        Id = id;
        IssueId = issueId;
    }
}

public sealed class AcceptedByAssigneeActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.AcceptedByAssignee;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> AssigneeUserId { get; private set; }
    public Id<User> RequesterUserId { get; private set; }

    AcceptedByAssigneeActivity()
    {
    }

    /// <summary>
    /// Takes the assignee before the requester, the same order as HelpRequestedActivity.
    /// </summary>
    public AcceptedByAssigneeActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId,
        Id<User> assigneeUserId, Id<User> requesterUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        AssigneeUserId = assigneeUserId;
        RequesterUserId = requesterUserId;
    }
}

public sealed class HelpProvidedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.HelpProvided;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> AssigneeUserId { get; private set; }

    HelpProvidedActivity()
    {
    }

    /// <summary>
    /// Records only the assignee besides the editor; there is no requester on this activity.
    /// </summary>
    public HelpProvidedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId, Id<User> assigneeUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        AssigneeUserId = assigneeUserId;
    }
}

public sealed class HelpRequestedActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.HelpRequested;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> AssigneeUserId { get; private set; }
    public Id<User> RequesterUserId { get; private set; }

    HelpRequestedActivity()
    {
    }

    /// <summary>
    /// Takes the assignee before the requester, the same order as AcceptedByAssigneeActivity.
    /// </summary>
    public HelpRequestedActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId,
        Id<User> assigneeUserId, Id<User> requesterUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        AssigneeUserId = assigneeUserId;
        RequesterUserId = requesterUserId;
    }
}

public sealed class AssigneeInvitationCancelledActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.AssigneeInvitationCancelled;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }

    AssigneeInvitationCancelledActivity()
    {
    }

    public AssigneeInvitationCancelledActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
    }
}

public sealed class HelpRequestCancelledActivity : IUserTriggeredIssueActivity, IIssueActivity
{
    public ActivityType ActivityType => ActivityType.HelpRequestCancelled;
    public Id<IIssueActivity> Id { get; private set; }
    public Id<Issue> IssueId { get; private set; }
    public Id<User> EditorUserId { get; private set; }
    public Id<User> RequesterUserId { get; private set; }
    public Id<User> AssigneeUserId { get; private set; }

    HelpRequestCancelledActivity()
    {
    }

    /// <summary>
    /// Takes the requester before the assignee, the reverse of HelpRequestedActivity, so a caller
    /// copying arguments from one constructor to the other must swap them. The assignments below
    /// are matched by name, so their order does not matter.
    /// </summary>
    public HelpRequestCancelledActivity(Id<IIssueActivity> id, Id<Issue> issueId, Id<User> editorUserId,
        Id<User> requesterUserId, Id<User> assigneeUserId)
    {
        Id = id;
        IssueId = issueId;
        EditorUserId = editorUserId;
        AssigneeUserId = assigneeUserId;
        RequesterUserId = requesterUserId;
    }
}
