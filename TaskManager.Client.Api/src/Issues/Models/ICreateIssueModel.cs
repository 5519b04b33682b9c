/*
 * Describes the input for creating an issue: title, due, remind and delay dates, description,
 * assignee and requester, context names, checklist items, cycle, workgroup and lifecycle stage.
 * Only five members have setters, namely the description recording, project id, description
 * transcription, summary id and attachments; all the others are read-only through this interface.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Projects;
using TaskManager.ReadModel.IssueAssistance;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Client.Api.Issues.Models
{
    public interface ICreateIssueModel
    {
        /// <summary>
        /// Nullable, so a model can carry no issue id.
        /// </summary>
        Id<Issue>? Id { get; }
        string Title { get; }
        bool InfiniteDelay { get; }
        DateTime? DueDate { get; }
        DateTime? RemindDate { get; }
        string DescriptionText { get; }
        CollaboratorModel Assignee { get; }
        CollaboratorModel Requester { get; }
        IEnumerable<string> ContextNames { get; }
        IEnumerable<string> WorkgroupContextNames { get; }
        IEnumerable<IssueChecklistItemModel> ChecklistItems { get; }
        CycleSettingsModel Cycle { get; }
        DateTime? DelayDate { get; }
        IssueLifecycleStage? LifecycleStage { get; }
        WorkgroupModel Workgroup { get; }

        DescriptionRecordingModel DescriptionRecording { get; set; }
        
        Id<Project>? ProjectId { get; set; }
        DescriptionTranscriptionModel DescriptionTranscription { get; set; }
        Id<IssueSummary>? SummaryId { get; set; }
        
        /// <summary>
        /// List of extra attachments included with new task
        /// </summary>
        IReadOnlyCollection<AttachmentModel> Attachments { get; set; }
    }
}
