/*
 * Describes a project's issues as a flat list. Each entry gives an issue id, an optional parent id
 * and a sort order, so the hierarchy and ordering come from ParentIssueId links and SortOrder
 * values rather than nesting. An entry can be flagged new and carry the fields for a new issue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Workgroups;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Client.Api.Projects.Models;

public class UpdateProjectModelV2
{
    public IReadOnlyList<ProjectIssueData> IssuesList { get; set; }

    /// <summary>
    /// Entries are structs, so they are copied by value, and a missing NewIssueData is an empty
    /// Nullable&lt;IssueData&gt; rather than a null reference.
    /// </summary>
    public struct ProjectIssueData
    {
        public Id<Issue> IssueId { get; set; }
        public Id<Issue>? ParentIssueId { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// IsNew and NewIssueData are separate fields, so the model alone lets either appear
        /// without the other.
        /// </summary>
        public bool IsNew { get; set; }
        public IssueData? NewIssueData { get; set; }
    }

    public struct IssueData
    {
        /// <summary>
        /// Title is limited to 250 characters when model validation checks this nested struct.
        /// </summary>
        [MaxLength(250)]
        public string Title { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? RemindDate { get; set; }
        public string DescriptionText { get; set; }
        public CollaboratorModel Assignee { get; set; }
        /// <summary>
        /// Clients of this model send the requester as PendingRequester; UpdateProjectModelV3 names
        /// the same field Requester.
        /// </summary>
        public CollaboratorModel PendingRequester { get; set; }
        public IEnumerable<string> ContextNames { get; set; }
        public DateTime? DelayDate { get; set; }
        public IssueLifecycleStage? LifecycleStage { get; set; }
        public WorkgroupModel Workgroup { get; set; }
        public bool WholeWorkgroup { get; set; }
    }

    public class WorkgroupModel
    {
        public Id<Workgroup>? Id { get; set; }
        public Id<WorkgroupSection>? SectionId { get; set; }
    }
}
