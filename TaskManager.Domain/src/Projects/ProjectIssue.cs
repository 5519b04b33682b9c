/*
 * Represents one node of a project's issue tree. Each node holds a copy of one issue's fields
 * taken from ProjectIssueData, a link to its parent and a list of its children. A node is built
 * from data either as a root or under a parent, grows through AddChild or AppendChild, and is
 * turned back into data with GetIssueData. The field setters are internal, so only this assembly
 * can edit an issue's fields.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using DateOnly = TaskManager.Common.Types.DateOnly;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Projects
{
    public class ProjectIssue
    {
        /// <summary>
        /// Children are kept in insertion order, and SortOrder is stored but not used to order this
        /// list.
        /// </summary>
        private readonly List<ProjectIssue> _children;

        public Id<Issue> IssueId { get; }
        public string Title { get; internal set; }
        public Id<User> RequesterId { get; internal set; }
        public Id<User> AssigneeId { get; internal set; }
        public IReadOnlyCollection<Id<User>> Watchers { get; internal set; }
        public Id<User>? PendingAssigneeId { get; internal set; }
        public Id<Workgroup>? WorkgroupId { get; internal set; }
        public ProjectIssueState State { get; internal set; }
        public DateOnly? DueDate { get; internal set; }
        public bool IsHelpRequested { get; internal set; }
        
        public ProjectIssue Parent { get; private set; }
        /// <summary>
        /// A node is a root only if it was built without a parent. RemoveChild does not clear
        /// Parent, so a node that has been removed still reports that it is not a root.
        /// </summary>
        public bool IsRoot => Parent == null;
        public IReadOnlyList<ProjectIssue> Children => _children;
        public bool IsLocked { get; private set; }
        public int SortOrder { get; set; }
        public bool HasAssigneeInvitation { get; set; }

        /// <summary>
        /// Builds a root node. Watchers is copied with ToList, so later changes to the source
        /// collection do not reach this node.
        /// </summary>
        public ProjectIssue(ProjectIssueData issue)
        {
            Parent = null;
            _children = new List<ProjectIssue>();
            IssueId = issue.Id;
            Title = issue.Title;
            RequesterId = issue.RequesterId;
            AssigneeId = issue.AssigneeId;
            PendingAssigneeId = issue.PendingAssigneeId;
            WorkgroupId = issue.WorkgroupId;
            State = issue.State;
            DueDate = issue.DueDate;
            IsHelpRequested = issue.IsHelpRequested;
            SortOrder = issue.SortOrder;
            Watchers = issue.Watchers.ToList();
            HasAssigneeInvitation = issue.HasAssigneeInvitation;
        }
        
        /// <summary>
        /// Links the new node to its parent but does not add it to the parent's children; AddChild
        /// does both.
        /// </summary>
        public ProjectIssue(ProjectIssueData issue, ProjectIssue parent)
        {
            Parent = parent;
            _children = new List<ProjectIssue>();
            IssueId = issue.Id;
            Title = issue.Title;
            RequesterId = issue.RequesterId;
            AssigneeId = issue.AssigneeId;
            PendingAssigneeId = issue.PendingAssigneeId;
            WorkgroupId = issue.WorkgroupId;
            State = issue.State;
            DueDate = issue.DueDate;
            IsHelpRequested = issue.IsHelpRequested;
            SortOrder = issue.SortOrder;
            HasAssigneeInvitation = issue.HasAssigneeInvitation;
            Watchers = issue.Watchers.ToList();
        }

        public ProjectIssue AddChild(ProjectIssueData projectIssueData)
        {
            ProjectIssue projectIssue = new(projectIssueData, this);
            _children.Add(projectIssue);
            return projectIssue;
        }

        /// <summary>
        /// Re-parents an existing node and appends it here. The node stays in any earlier parent's
        /// list unless RemoveChild is also called on that parent.
        /// </summary>
        internal void AppendChild(ProjectIssue issue)
        {
            issue.Parent = this;
            _children.Add(issue);
        }

        /// <summary>
        /// Sets IsLocked, which Unlock clears. The lock flag is not part of the data returned by
        /// GetIssueData.
        /// </summary>
        public void Lock(ProjectIssueLock @lock)
        {
            IsLocked = true;
        }

        public void RemoveChild(ProjectIssue issue)
        {
            _children.Remove(issue);
        }

        public void Unlock(ProjectIssueLock @lock)
        {
            IsLocked = false;
        }

        /// <summary>
        /// Copies the node's own fields into new data, with Watchers as a new list. Parent,
        /// children and the lock flag are not included.
        /// </summary>
        public ProjectIssueData GetIssueData()
        {
            return new ProjectIssueData
            {
                Id = IssueId,
                Title = Title,
                RequesterId = RequesterId,
                AssigneeId = AssigneeId,
                PendingAssigneeId = PendingAssigneeId,
                HasAssigneeInvitation = HasAssigneeInvitation,
                WorkgroupId = WorkgroupId,
                State = State,
                DueDate = DueDate,
                IsHelpRequested = IsHelpRequested,
                Watchers = Watchers.ToList(),
                SortOrder = SortOrder
            };
        }
    }
}
