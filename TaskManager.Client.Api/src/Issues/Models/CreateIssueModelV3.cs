/*
 * Request body for creating an issue through ICreateIssueModel. Nearly every field is optional, so
 * a client can supply as much as it likes: its own issue id, dates, requester and assignee,
 * context names, checklist items, cycle settings, workgroup, project, summary and attachments. The
 * nested models in this namespace carry the details of those parts.
 */
using System.ComponentModel.DataAnnotations;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Projects;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Client.Api.Issues.Models;

public class CreateIssueModelV3 : ICreateIssueModel
{
    public Id<Issue>? Id { get; set; }
    /// <summary>
    /// Titles longer than 250 characters fail model validation; a null title passes, because
    /// MaxLength ignores null.
    /// </summary>
    [MaxLength(250)]
    public string? Title { get; set; }
    /// <summary>
    /// Plain bool flags such as this one, MarkedAsNewThing and WholeWorkgroup default to false when
    /// omitted.
    /// </summary>
    public bool InfiniteDelay { get; set; }
    public DateTime? DueDate { get; set; }
    public DateTime? RemindDate { get; set; }
    public string? DescriptionText { get; set; }
    public CollaboratorModel? Assignee { get; set; }
    public CollaboratorModel? Requester { get; set; }
    public IEnumerable<string>? ContextNames { get; set; }
    public IEnumerable<string>? WorkgroupContextNames { get; set; }
    public IEnumerable<IssueChecklistItemModel>? ChecklistItems { get; set; }
    public CycleSettingsModel? Cycle { get; set; }
    public DateTime? DelayDate { get; set; }
    public IssueLifecycleStage? LifecycleStage { get; set; }
    public WorkgroupModel? Workgroup { get; set; }
    public bool MarkedAsNewThing { get; set; }
    public DescriptionRecordingModel? DescriptionRecording { get; set; }
    public DescriptionTranscriptionModel? DescriptionTranscription { get; set; }
    public Id<Project>? ProjectId { get; set; }
    public Id<IssueSummary>? SummaryId { get; set; }
    public IReadOnlyCollection<AttachmentModel>? Attachments { get; set; }
    public bool WholeWorkgroup { get; set; }
}
