/*
 * Carries the data for creating issue CreatedIssueId as a copy of SourceIssueId made by CreatorId.
 * It holds the copied content: attachments, checklist items, context and workgroup-context ids, a
 * summary and external links. CreationDateTime, AssigneeInvitationId and RecordingAttachmentId may
 * be null. Summary and ExternalLink are plain data holders filled through their constructors.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Users;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DuplicateIssue : Command
{
    public Id<Issue> CreatedIssueId { get; set; }
    public Id<Issue> SourceIssueId { get; set; }
    public Id<User> CreatorId { get; set; }
    public DateTime? CreationDateTime { get; set; }
    public Id<IssueAssigneeInvitation>? AssigneeInvitationId { get; set; }
    public long? RecordingAttachmentId { get; set; }
    
    /// <summary>
    /// These collections and Summary are declared non-nullable but start as null!, so they must be
    /// assigned before the command is used.
    /// </summary>
    public IReadOnlyCollection<Attachment> Attachments { get; set; } = null!;
    public IReadOnlyCollection<IssueChecklistItem> ChecklistItems { get; set; } = null!;
    public IReadOnlyCollection<Id<Context>> ContextIds { get; set; } = null!;
    public IReadOnlyCollection<Id<WorkgroupContext>> WorkgroupContextIds { get; set; } = null!;
    public Summary Summary { get; set; } = null!;
    public IReadOnlyCollection<ExternalLink> ExternalLinks { get; set; } = null!;
}

/// <summary>
/// Pairs an issue-summary id with its text for the duplicated issue.
/// </summary>
public class Summary
{
    public Summary(Id<IssueSummary> id, string text)
    {
        Id = id;
        Text = text;
    }
    
    public Id<IssueSummary> Id { get; set; }
    public string Text { get; set; }
}
    
public class ExternalLink
{
    /// <summary>
    /// The creator argument is stored as CreatorUserId, while the other arguments map to properties
    /// of the same name.
    /// </summary>
    public ExternalLink(long id, ExternalLinkType type, string url, string externalId, Id<User> creator)
    {
        Id = id;
        Type = type;
        Url = url;
        ExternalId = externalId;
        CreatorUserId = creator;
    }
    
    public long Id { get; set; }
    public ExternalLinkType Type { get; set; }
    public string Url { get; set; }
    public string ExternalId { get; set; }
    public Id<User> CreatorUserId { get; set; }
}
