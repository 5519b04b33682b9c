/*
 * Materialized row for one issue inside one project, owned by a user. A row without ParentIssueId
 * is treated by ProjectsQuery as a project root, and the rest form the tree under it. Besides tree
 * placement and SortOrder, it carries issue fields such as state, due date, assignees and flags.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Projects.Views
{
    public class ProjectDetailsView : IUserScopedView
    {
        /// <summary>
        /// Identity joins project and issue ids with a colon, so project "p1" with issue "i7"
        /// yields "p1:i7". The same issue id can then have one row per project without a clash.
        /// </summary>
        public string ViewId => $"{ProjectId}:{IssueId}";

        public long Version { get; set; }
        public string OwnerUserId { get; set; }
        public string ProjectId { get; set; }
        public string IssueId { get; set; } 
        public string? ParentIssueId { get; set; }
        public int SortOrder { get; set; }
        public bool IsProjectClosed { get; set; }
        /// <summary>
        /// Only RelatedIssueId and RelatedProjectId are derived from the row's own ids. The other
        /// Related properties are get-only and are never assigned in this class.
        /// </summary>
        public string RelatedIssueId => IssueId;
        public string? RelatedUserId { get; }
        public string RelatedProjectId => ProjectId;
        public string? RelatedWorkgroupId { get; }
        public string? RelatedListName { get; }
        public string? RelatedInboxItemId { get; }
        public string Title { get; set; }
        public string? RequesterId { get; set; }
        public string? AssigneeId { get; set; }
        public string? PendingAssigneeId { get; set; }
        public string? WorkgroupId { get; set; }
        public ProjectIssueState IssueState { get; set; }
        public DateTime? DueDate { get; set; }
        public bool IsHelpRequested { get; set; }
        public bool IsLocked { get; set; }
        public bool IssueHasAssigneeInvitation { get; set; }
    }
}
