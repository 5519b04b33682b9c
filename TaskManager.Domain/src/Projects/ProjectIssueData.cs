/*
 * Holds one issue's fields in mutable form. ProjectIssue nodes are built from it, and GetIssueData
 * returns it.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using DateOnly = TaskManager.Common.Types.DateOnly;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Projects
{
    public class ProjectIssueData
    {
        public Id<Issue> Id { get; set; }
        public string Title { get; set; }
        public Id<User> RequesterId { get; set; }
        public Id<User> AssigneeId { get; set; }
        public Id<User>? PendingAssigneeId { get; set; }
        public Id<Workgroup>? WorkgroupId { get; set; }
        public bool HasAssigneeInvitation { get; set; }
        public ProjectIssueState State { get; set; }
        public DateOnly? DueDate { get; set; }
        public bool IsHelpRequested { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Defaults to an empty array, so the ProjectIssue constructors that call Watchers.ToList()
        /// still work when no watchers are set.
        /// </summary>
        public IReadOnlyCollection<Id<User>> Watchers { get; set; } = Array.Empty<Id<User>>();

    }
}
