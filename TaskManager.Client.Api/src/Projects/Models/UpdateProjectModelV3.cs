/*
 * Describes a project's issues as a flat list whose parent links and sort orders encode hierarchy
 * and ordering. An entry flagged new can carry the fields for a new issue. The requester field
 * here is called Requester.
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

public class UpdateProjectModelV3
{
    public IReadOnlyList<ProjectIssueData> IssuesList { get; set; }

    /// <summary>
    /// A struct, so entries copy by value, and a missing NewIssueData is an empty
    /// Nullable&lt;IssueData&gt;.
    /// </summary>
    public struct ProjectIssueData
    {
        public Id<Issue> IssueId { get; set; }
        public Id<Issue>? ParentIssueId { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Nothing in the type ties IsNew to NewIssueData, so code that reads an entry has to
        /// handle either field without the other.
        /// </summary>
        public bool IsNew { get; set; }
        public IssueData? NewIssueData { get; set; }
    }

    public struct IssueData
    {
        /// <summary>
        /// Title is capped at 250 characters wherever model validation checks this nested struct.
        /// </summary>
        [MaxLength(250)]
        public string Title { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? RemindDate { get; set; }
        public string DescriptionText { get; set; }
        public CollaboratorModel Assignee { get; set; }
        /// <summary>
        /// Serialises as Requester, which differs from the PendingRequester name used by
        /// UpdateProjectModelV2.
        /// </summary>
        public CollaboratorModel Requester { get; set; }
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
