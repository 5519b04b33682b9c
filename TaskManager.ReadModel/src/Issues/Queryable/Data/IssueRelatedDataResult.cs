/*
 * Defines internal data shapes for issue reads: an issue's attachment to a named list, a struct
 * that gathers one issue with its related records and list and project state, and a projection of
 * an external link's fields.
 */
using TaskManager.ReadModel.Cycles;
using TaskManager.ReadModel.Inbox;
using TaskManager.ReadModel.IssueSummaries.Views;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Issues.Queryable.Data;

using Views;

/// <summary>
/// All three members are nullable, so an instance may lack any of them.
/// </summary>
internal class IssueListAssignation
{
    public string? IssueId { get; set; }
    public string? ListName { get; set; }
    public DateTime? AttachedAt { get; set; }
}

/// <summary>
/// As a struct, assignment copies every property, so changing a copy's scalars leaves the original
/// untouched, but both copies share the same list objects.
/// </summary>
internal struct IssueRelatedData
{
    public IssueDetailsView? Issue { get; set; }
    /// <summary>
    /// The list properties have no initializers, so in a default instance they are null until set.
    /// </summary>
    public List<IssueActivity> ActivityStream { get; set; }
    public List<NewActivityBoxItemView> NewActivityBoxItems { get; set; }
    public List<IssueAttachmentView> Attachments { get; set; }
    public List<IssueCommentsAttachmentView> CommentsAttachments { get; set; }
    public List<IssueAttachmentsUploadQueueView> UploadingAttachments { get; set; }
    public IssueAssigneeInvitationsView? AssigneeInvitation { get; set; }
    public CycleDetailsView? Cycle { get; set; }
    public string? ListName { get; set; } // For lists as sections feature
    public int SortOrder { get; set; } // Sort order in issue chronological list
    public DateTime? AttachedToListAt { get; set; }
    public DateTime? ReceivedAt { get; set; }
    public DateTime? ActivityStreamLastSeenAt { get; set; }
    public string? ProjectId { get; set; }
    public ProjectDetailsView? Project { get; set; }
    public bool IsProjectClosed { get; set; }
    public bool IsProjectHidden { get; set; }
    public bool IsLocked { get; set; }
    public IssueSummaryView Summary { get; set; }
    public List<ExternalLinkProjection> ExternalLinks { get; set; }
    public List<string> ContextIds { get; set; }
    public List<string> WorkgroupContextIds { get; set; }
}

/// <summary>
/// Url and Type are declared non-nullable, while ExternalId and CreatorUserId may be null.
/// </summary>
internal class ExternalLinkProjection
{
    public long Id { get; set; }
    public string Url { get; set; }
    public string? ExternalId { get; set; }
    public string Type { get; set; }
    public string? CreatorUserId { get; set; }
}
