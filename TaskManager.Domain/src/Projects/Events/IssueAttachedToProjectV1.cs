/*
 * Domain event recording that an issue was attached to a project. It names the project, the editor
 * and the parent issue, and carries a copy of the attached issue's title, requester, assignee,
 * pending assignee, workgroup, state, due date, help flag and sort order.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;
using DateOnly = TaskManager.Common.Types.DateOnly;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Projects.Events
{
    public class IssueAttachedToProjectV1 : DomainEvent
    {
        public Id<Project> ProjectId { get; protected set; }
        public Id<User> EditorId { get; protected set; }
        public Id<Issue> ParentIssueId { get; protected set; }
        public Id<Issue> IssueId { get; protected set; }
        public string IssueTitle { get; protected set; }
        public Id<User> IssueRequesterId { get; protected set; }
        public Id<User> IssueAssigneeId { get; protected set; }
        public Id<User>? IssuePendingAssigneeId { get; protected set; }
        public Id<Workgroup>? IssueWorkgroupId { get; protected set; }
        public IssueState IssueState { get; protected set; }
        public DateOnly? IssueDueDate { get; protected set; }
        public bool IssueHasHelpRequested { get; protected set; }
        public int SortOrder { get; protected set; }

        /// <summary>
        /// The constructor is protected, so only derived types can create the event, and the
        /// protected setters keep outside code from changing its values.
        /// </summary>
        protected IssueAttachedToProjectV1()
        {
        }
    }
}
