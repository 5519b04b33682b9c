/*
 * Keeps a project as an event-sourced aggregate: a tree of issues under one root issue, a set of
 * members collected from that tree, open/closed and deleted flags, and locks placed on parent
 * issues. Each public method checks its preconditions and records changes only by calling Apply
 * with an event; the matching private When handler then mutates Tree, _issueLocks or _members, so
 * replaying the same events rebuilds the same state. Because a handler runs inside Apply, code
 * after an Apply call already sees the updated tree. Attaching, moving, detaching and state
 * changes then call the lock helpers on the affected parents. Methods that can change who takes
 * part in issues finish with UpdateProjectMembersList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Extensions.Enum;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects.Events;
using TaskManager.Domain.Projects.Events.IssueDetachedFromProject;
using TaskManager.Domain.Projects.Events.ProjectIssueAssigneeChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueDueDateChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueHelpRequestStateChanged;
using TaskManager.Domain.Projects.Events.ProjectIssuePendingAssigneeChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueRequesterChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueStateChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueTitleChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueWorkgroupChanged;
using TaskManager.Domain.Projects.Exceptions;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Projects
{
    public class Project
        : EventSourcedEntity<Project>, IAggregateRoot
    {
        /// <summary>
        /// Maps an issue id to the lock currently held on it. An entry is added only by the
        /// ProjectIssueLockedV1 handler and removed only by the ProjectIssueUnlockedV1 handler, so
        /// it mirrors the IsLocked flag of the tree nodes.
        /// </summary>
        private readonly IDictionary<Id<Issue>, ProjectIssueLock> _issueLocks = new Dictionary<Id<Issue>, ProjectIssueLock>();
        private readonly HashSet<ProjectMember> _members = new HashSet<ProjectMember>();
        /// <summary>
        /// Counts locks ever issued and is never decremented, so each new lock name is distinct
        /// within the project. It is raised in the event handler, not in LockIssue, so replaying
        /// the stream restores the same count.
        /// </summary>
        private int _issuedLocksCounter = 0;
        public IReadOnlyCollection<ProjectMember> Members => _members;

        /// <summary>
        /// Set by the ProjectCreatedV4 handler, which is how a project rebuilt from its stream gets
        /// its id back.
        /// </summary>
        public override Id<Project> Id { get; protected set; }

        protected internal ProjectTree Tree { get; protected set; }

        protected internal bool IsClosed { get; protected set; }

        protected internal bool IsDeleted { get; protected set; }

        /// <summary>
        /// A project cannot be started from a resolved issue. The given issue becomes the root, and
        /// the member list is computed straight away from its requester, assignee and other people.
        /// </summary>
        public Project(Id<Project> id, Id<User> creator, ProjectIssueData issue)
        {
            Assert.False<NotResolvedIssueRequired>(issue.State == ProjectIssueState.Resolved, issue.Id);
            Apply(new ProjectCreatedV4(id, creator, issue));
            UpdateProjectMembersList();
        }

        /// <summary>
        /// Rebuilds a stored project by replaying its events through the When handlers.
        /// </summary>
        public Project(IEnumerable<IEvent> domainEvents, int streamVersion)
            : base(domainEvents, streamVersion) { }

        protected Project(int streamVersion)
            : base(streamVersion) { }

        /// <summary>
        /// Builds a tree that holds only the root issue, with sort order 0, from the fields carried
        /// by the event.
        /// </summary>
        private void When(ProjectCreatedV4 projectCreated)
        {
            Id = projectCreated.Id;
            Tree = new ProjectTree(
                new ProjectIssueData
                {
                    Id = projectCreated.IssueId,
                    State = projectCreated.IssueState,
                    Title = projectCreated.IssueTitle,
                    AssigneeId = projectCreated.IssueAssigneeId,
                    DueDate = projectCreated.IssueDueDate,
                    RequesterId = projectCreated.IssueRequesterId,
                    WorkgroupId = projectCreated.IssueWorkgroupId,
                    IsHelpRequested = projectCreated.IssueHasHelpRequested,
                    HasAssigneeInvitation = projectCreated.IssueHasAssigneeInvitation,
                    PendingAssigneeId = projectCreated.IssuePendingAssigneeId,
                    Watchers = projectCreated.Watchers,
                    SortOrder = 0
                }
            );

            IsClosed = false;
        }

        /// <summary>
        /// Returns null both when the issue is not in the tree and when it is the root, because the
        /// root has no parent.
        /// </summary>
        public Id<Issue>? GetParentIssueId(Id<Issue> issueId)
        {
            var issue = Tree.FindIssue(issueId);

            return issue?.Parent?.IssueId;
        }

        /// <summary>
        /// Reshapes the project to match expectedTreeShape. Issues that appear only in the expected
        /// tree are attached, using their entries in attachingIssuesData. Existing issues whose
        /// parent or sort order differ are moved. Non-root issues missing from the expected tree
        /// are detached. Returns the ids of the issues that were attached and detached.
        /// </summary>
        public UpdateResult Update(
            Id<User> editorId,
            Tree<Id<Issue>> expectedTreeShape,
            IReadOnlyDictionary<Id<Issue>, ProjectIssueData> attachingIssuesData
        ) {
            Assert.False<OpenProjectRequired>(IsClosed, Id);
            // The root of the expected tree must be the current root issue, because the root can
            // never be replaced.
            Assert.True<CannotChangeProjectRootIssueId>(Tree.Root.IssueId == expectedTreeShape.Root.Id, Id);

            // Snapshot taken before any change, so the detach pass below sees every issue that
            // existed when the call began, including those moved during the walk.
            var currentIssues = Tree.GetAllIssuesDepthFirst();

            HashSet<Id<Issue>> includedIssues = new HashSet<Id<Issue>>();
            Stack<TreeNode<Id<Issue>>> issuesToProcess = new Stack<TreeNode<Id<Issue>>>();

            issuesToProcess.Push(expectedTreeShape.Root);

            var attachedIssues = new List<Id<Issue>>();
            var detachedIssues = new List<Id<Issue>>();

            // Depth-first walk over the expected tree. A node is popped before its children, so a
            // parent is always in the tree by the time a new child is attached to it.
            while (issuesToProcess.TryPop(out var childNode))
            {
                // An id that appears twice in the expected shape is rejected instead of being
                // attached or moved a second time.
                Assert.False<DuplicatedIssueInExpectedTree>(includedIssues.Contains(childNode.Id), childNode.Id);

                var projectIssue = Tree.FindIssue(childNode.Id);
                includedIssues.Add(childNode.Id);

                foreach (var childrenNode in childNode.Children)
                {
                    issuesToProcess.Push(childrenNode);
                }

                // The root has no parent in the expected shape and is already checked above, so
                // there is nothing to attach or move for it.
                if (childNode.Parent == null)
                {
                    continue;
                }

                if (projectIssue == null)
                {
                    if (!attachingIssuesData.TryGetValue(childNode.Id, out var issueData))
                    {
                        throw new AttachingIssueDataRequired(childNode.Id);
                    }
                    
                    AttachIssueToTree(editorId, issueData, childNode.Parent.Id);
                    attachedIssues.Add(issueData.Id);
                }
                else if (childNode.Parent.Id != projectIssue.Parent.IssueId
                         || childNode.SortOrder != projectIssue.SortOrder)
                {
                    // Example: an issue under X with sort order 2 that is expected under X with
                    // sort order 0 differs only in order, so MoveIssue just updates its sort
                    // order.
                    MoveIssue(editorId, projectIssue.IssueId, childNode.Parent.Id, childNode.SortOrder);
                }
            }

            // Every non-root issue that did not turn up in the walk is detached. DetachIssue still
            // requires a leaf with no lock, so removing a branch relies on the order of this list.
            foreach (var projectIssue in currentIssues)
            {
                if (projectIssue.IsRoot || includedIssues.Contains(projectIssue.IssueId)) continue;

                DetachIssue(editorId, projectIssue.IssueId);
                detachedIssues.Add(projectIssue.IssueId);
            }

            UpdateProjectMembersList();

            return new UpdateResult(attachedIssues, detachedIssues);
        }

        /// <summary>
        /// Attach tree of issues to root of project.
        /// </summary>
        /// <param name="editorId">User who is attaching</param>
        /// <param name="tree">Issues tree structure</param>
        /// <param name="issuesData">Issues attaching, tree contains</param>
        /// <exception cref="OpenProjectRequired"></exception>
        /// <exception cref="AttachingIssueDataRequired">
        /// IssueData for each issue in tree should be passed
        /// </exception>
        /// <exception cref="IssueAlreadyAttached"></exception>
        public void AttachSubtree(Id<User> editorId, Tree<Id<Issue>> tree, Dictionary<Id<Issue>, ProjectIssueData> issuesData)
        {
            // Issues not listed in this summary: the subtree root goes under the project root, and
            // every other node goes under its parent in the given tree, with the sort order
            // carried by its data.
            Assert.False<OpenProjectRequired>(IsClosed, Id);

            var stack = new Stack<TreeNode<Id<Issue>>>();
            stack.Push(tree.Root);

            while (stack.TryPop(out var node))
            {
                // Each node is checked just before it is attached, so an id that is already in the
                // project stops the walk with IssueAlreadyAttached.
                Assert.True<IssueAlreadyAttached>(Tree.FindIssue(node.Id) == null, node.Id, Id);

                foreach (var childrenNode in node.Children)
                {
                    stack.Push(childrenNode);
                }

                if (!issuesData.TryGetValue(node.Id, out var issueData))
                {
                    throw new AttachingIssueDataRequired(node.Id);
                }

                // The subtree root has no attachment point of its own in the project, so it hangs
                // off the project root. Since the stack yields a parent before its children,
                // node.Parent.Id is already in the tree here.
                var parentIssueId = ReferenceEquals(node, tree.Root) ? Tree.Root.IssueId : node.Parent.Id;
                AttachIssueToTree(editorId, issueData, parentIssueId);
            }

            UpdateProjectMembersList();
        }

        /// <summary>
        /// Does nothing if the project is already closed, so a repeated resolve of the root records
        /// no extra event.
        /// </summary>
        private void Close(Id<User> editorId)
        {
            if (IsClosed)
            {
                return;
            }

            Apply(new ProjectClosedV1(Id, editorId));
        }

        private void When(ProjectClosedV1 projectClosed)
        {
            IsClosed = true;
        }

        /// <summary>
        /// Does nothing if the project is already open.
        /// </summary>
        private void Open(Id<User> editorId)
        {
            if (!IsClosed)
            {
                return;
            }

            Apply(new ProjectOpenedV1(Id, editorId));
        }

        private void When(ProjectOpenedV1 projectOpened)
        {
            IsClosed = false;
        }

        /// <summary>
        /// Calling this again returns false with no ids and records nothing. Otherwise only the
        /// requester of the root issue may delete. All non-root issues are detached one at a time,
        /// then the root, and then the deletion event is recorded.
        /// </summary>
        public DeleteResult Delete(Id<User> editorId)
        {
            if (IsDeleted)
            {
                return new DeleteResult(false, Array.Empty<Id<Issue>>());
            }

            Assert.True<InvalidPermissions>(
                Tree.Root.RequesterId == editorId,
                "Only root requester can delete project"
            );
            var detachedIssues = new List<Id<Issue>>();

            // Records the detach event for the root directly, skipping DetachIssue, which forbids
            // detaching the root. The detach handler leaves the root node in place, so
            // Tree.Root.IssueId can still be read for the ProjectDeletedV1 event.
            void DetachRoot(Id<User> editorId)
            {
                Apply(new IssueDetachedFromProjectV1(Id, editorId, Tree.Root.IssueId));

                detachedIssues.Add(Tree.Root.IssueId);
            }

            // Each DetachIssue call still requires the issue to be an unlocked leaf at the moment
            // it is reached.
            foreach (var projectIssue in Tree.GetAllIssuesDepthFirst().Where(x => !x.IsRoot))
            {
                DetachIssue(editorId, projectIssue);
                detachedIssues.Add(projectIssue.IssueId);
            }

            DetachRoot(editorId);

            Apply(new ProjectDeletedV1(Id, editorId, Tree.Root.IssueId));

            return new DeleteResult(true, detachedIssues);
        }

        private void When(ProjectDeletedV1 projectDeleted)
        {
            IsDeleted = true;
        }

        /// <summary>
        /// Moving the root is refused. The event is applied before the lock checks, so the old
        /// parent's child list no longer holds the moved issue when it is checked for unlocking.
        /// </summary>
        private void MoveIssue(Id<User> editorId, Id<Issue> issueId, Id<Issue> newParentIssueId, int newSortOrder)
        {
            var projectIssue = Tree.FindIssue(issueId);
            Assert.False<CannotChangeProjectRootIssueId>(projectIssue.IsRoot, Id);
            var oldParentIssue = projectIssue.Parent;
            var projectIssueNewParent = Tree.FindIssue(newParentIssueId);

            Apply(new IssueMovedInProjectTreeV1(Id, issueId, newParentIssueId, newSortOrder));

            // An open or in-review issue locks its new parent, unless that parent is already
            // locked or resolved.
            if (IsIssueOpenState(projectIssue.State) && ShouldLockIssue(projectIssueNewParent))
            {
                LockIssue(editorId, projectIssueNewParent);
            }

            // The old parent keeps its lock only while some remaining child is still open or in
            // review.
            if (ShouldUnlockIssue(oldParentIssue))
            {
                UnlockIssue(editorId, oldParentIssue);
            }
        }

        /// <summary>
        /// The sort order is always overwritten. If the parent is the same, this is only a reorder
        /// and the node stays where it is. Sibling sort orders are not renumbered here.
        /// </summary>
        private void When(IssueMovedInProjectTreeV1 issueMovedInProjectTree)
        {
            var issueId = issueMovedInProjectTree.IssueId;
            var newParentIssueId = issueMovedInProjectTree.NewParentIssueId;

            var projectIssue = Tree.FindIssue(issueId);
            var oldParentIssue = projectIssue.Parent;
            var projectIssueNewParent = Tree.FindIssue(newParentIssueId);
            projectIssue.SortOrder = issueMovedInProjectTree.NewSortOrder;
            if (oldParentIssue.IssueId == projectIssueNewParent.IssueId) return;

            oldParentIssue.RemoveChild(projectIssue);
            projectIssueNewParent.AppendChild(projectIssue);
        }

        /// <summary>
        /// Puts the issue after the root's current children. Example: with three children at 0, 1
        /// and 2, the new issue gets sort order 3.
        /// </summary>
        public void AttachIssue(Id<User> editorId, ProjectIssueData issue)
        {
            Assert.False<OpenProjectRequired>(IsClosed, Id);
            Assert.False<NotResolvedIssueRequired>(issue.State == ProjectIssueState.Resolved, issue.Id);

            issue.SortOrder = Tree.Root.Children.Count;
            AttachIssueToTree(editorId, issue, Tree.Root.IssueId);

            UpdateProjectMembersList();
        }

        /// <summary>
        /// Like the overload above, but under a given parent, which must already be in the project.
        /// </summary>
        public void AttachIssue(Id<User> editorId, ProjectIssueData issue, Id<Issue> parentIssueId)
        {
            Assert.False<OpenProjectRequired>(IsClosed, Id);
            Assert.False<NotResolvedIssueRequired>(issue.State == ProjectIssueState.Resolved, issue.Id);
            Assert.True<ParentRequired>(Tree.FindIssue(parentIssueId) != null, Id, parentIssueId);

            // The new issue is appended after the parent's existing children.
            issue.SortOrder = Tree.FindIssue(parentIssueId)!.Children.Count;
            AttachIssueToTree(editorId, issue, parentIssueId);

            UpdateProjectMembersList();
        }

        /// <summary>
        /// Shared by every attach path: checks that the issue is new, records the attachment under
        /// the parent, and locks the parent if the new issue is open or in review. It does not
        /// refresh members, so each caller does that once at the end.
        /// </summary>
        private void AttachIssueToTree(Id<User> editorId, ProjectIssueData issue, Id<Issue> parentIssueId)
        {
            Assert.True<IssueAlreadyAttached>(Tree.FindIssue(issue.Id) == null, issue.Id, Id);

            var parentIssue = Tree.FindIssue(parentIssueId);

            Apply(new IssueAttachedToProjectV3(Id, editorId, parentIssue.IssueId, issue));

            if (IsIssueOpenState(issue.State) && ShouldLockIssue(parentIssue))
            {
                LockIssue(editorId, parentIssue);
            }
        }

        /// <summary>
        /// Null watchers from older events become an empty list, so later member collection does
        /// not have to handle null.
        /// </summary>
        private void When(IssueAttachedToProjectV3 issueAttachedToProject)
        {
            var parentIssue = Tree.FindIssue(issueAttachedToProject.ParentIssueId);
            parentIssue.AddChild(
                new ProjectIssueData
                {
                    Id = issueAttachedToProject.IssueId,
                    State = issueAttachedToProject.IssueState,
                    Title = issueAttachedToProject.IssueTitle,
                    AssigneeId = issueAttachedToProject.IssueAssigneeId,
                    DueDate = issueAttachedToProject.IssueDueDate,
                    RequesterId = issueAttachedToProject.IssueRequesterId,
                    WorkgroupId = issueAttachedToProject.IssueWorkgroupId,
                    IsHelpRequested = issueAttachedToProject.IssueHasHelpRequested,
                    PendingAssigneeId = issueAttachedToProject.IssuePendingAssigneeId,
                    HasAssigneeInvitation = issueAttachedToProject.IssueHasAssigneeInvitation,
                    Watchers = issueAttachedToProject.Watchers ?? Array.Empty<Id<User>>(),
                    SortOrder = issueAttachedToProject.SortOrder
                }
            );
        }

        /// <summary>
        /// The matching node is flagged as locked and the lock is recorded. Dictionary.Add would
        /// throw if the issue were already in the map, which ShouldLockIssue avoids by checking
        /// IsLocked first.
        /// </summary>
        private void When(ProjectIssueLockedV1 projectIssueLocked)
        {
            Tree.FindIssue(projectIssueLocked.IssueId).Lock(projectIssueLocked.Lock);
            _issueLocks.Add(projectIssueLocked.IssueId, projectIssueLocked.Lock);
            _issuedLocksCounter++;
        }

        private void When(ProjectIssuePendingRequesterChangedV1 pendingRequesterChanged)
        {
        }

        /// <summary>
        /// Detaches the issue and every issue below it, returning a copy of that subtree built from
        /// the issues' data. The siblings that followed the issue are then shifted down one place.
        /// </summary>
        public ProjectTree DetachIssueRecursively(Id<User> editorId, Id<Issue> issueId)
        {
            var issue = Tree.FindIssue(issueId);
            Assert.True<AttachedIssueRequired>(issue != null, Id, issueId);

            var stack = new Stack<ProjectIssue>();
            stack.Push(issue);
            var subTree = new ProjectTree(issue.GetIssueData());

            // A node with children is pushed back under them, so its children are popped and
            // detached first. When the node comes up again, the detach handler has already emptied
            // its child list, so it is detached as a leaf and its children are not copied twice.
            // Example: A with children B and C detaches C, then B, then A.
            while (stack.TryPop(out var node))
            {
                if (node.Children.Any())
                {
                    stack.Push(node);
                    var subtreeNode = subTree.FindIssue(node.IssueId);

                    foreach (var child in node.Children)
                    {
                        subtreeNode.AddChild(child.GetIssueData());
                        stack.Push(child);
                    }
                }
                else
                {
                    DetachIssue(
                        editorId,
                        node
                    );
                }
            }

            // Closes the gap left by the removed issue. Example: siblings at 0, 1, 2 and 3 with
            // the issue at 1 become 0, 1 and 2, because 2 moves to 1 and 3 moves to 2.
            foreach (var parentChild in issue.Parent.Children.Where(x => x.SortOrder > issue.SortOrder))
            {
                Apply(
                    new IssueMovedInProjectTreeV1(
                        Id,
                        parentChild.IssueId,
                        parentChild.Parent.IssueId,
                        parentChild.SortOrder - 1
                    )
                );
            }

            UpdateProjectMembersList();

            return subTree;
        }

        /// <summary>
        /// Looks the issue up by id and fails with AttachedIssueRequired when it is not in the
        /// tree.
        /// </summary>
        private void DetachIssue(Id<User> editorId, Id<Issue> issueId)
        {
            var issue = Tree.FindIssue(issueId);
            Assert.True<AttachedIssueRequired>(issue != null, Id, issueId);

            DetachIssue(editorId, issue);
        }

        /// <summary>
        /// Only an unlocked leaf that is not the root can be detached. The parent is read after the
        /// event, when the issue is no longer among its children, so the unlock check sees only the
        /// remaining children.
        /// </summary>
        private void DetachIssue(Id<User> editorId, ProjectIssue issue)
        {
            Assert.False<CannotDetachProjectRootIssue>(issue.IsRoot, Id);
            Assert.False<LeafIssueRequired>(issue.Children.Any(), issue.IssueId);
            Assert.False<LockedLeafIssueFound>(issue.IsLocked, issue.IssueId);

            Apply(new IssueDetachedFromProjectV1(Id, editorId, issue.IssueId));

            var parentProjectIssue = issue.Parent;

            if (ShouldUnlockIssue(parentProjectIssue))
            {
                UnlockIssue(editorId, parentProjectIssue);
            }
        }

        /// <summary>
        /// Returns null when the issue holds no lock.
        /// </summary>
        public ProjectIssueLock? GetIssueLock(Id<Issue> issueId)
        {
            if (!_issueLocks.TryGetValue(issueId, out var projectLock))
            {
                return null;
            }

            return projectLock;
        }

        /// <summary>
        /// The lock name is the project id, a colon and the number of locks issued so far, so a
        /// project's first two locks end in ":0" and ":1".
        /// </summary>
        private void LockIssue(Id<User> editorId, ProjectIssue issue)
        {
            Apply(
                new ProjectIssueLockedV1(
                    Id,
                    issue.IssueId,
                    editorId,
                    new ProjectIssueLock($"{Id}:{_issuedLocksCounter}")
                )
            );
        }

        /// <summary>
        /// Null is allowed, so callers can pass the root's missing parent without checking for it.
        /// </summary>
        private bool ShouldLockIssue(ProjectIssue issue)
        {
            return issue != null
                   && !issue.IsLocked
                   && issue.State != ProjectIssueState.Resolved;
        }

        /// <summary>
        /// Requires a lock recorded for this issue, because the indexer throws when the key is
        /// absent. The same lock object is passed in the event so the handler can release it.
        /// </summary>
        private void UnlockIssue(Id<User> editorId, ProjectIssue issue)
        {
            var unlockReason = _issueLocks[issue.IssueId];

            Apply(
                new ProjectIssueUnlockedV1(
                    Id,
                    issue.IssueId,
                    editorId,
                    unlockReason
                )
            );
        }

        /// <summary>
        /// A locked issue stays locked while any of its children is open or in review. A child in
        /// any other state does not hold the lock.
        /// </summary>
        private bool ShouldUnlockIssue(ProjectIssue issue)
        {
            if (issue == null)
            {
                return false;
            }

            if (!issue.IsLocked)
            {
                return false;
            }

            var hasLockedChildren = issue.Children.Any(c => c.State.In(ProjectIssueState.Open, ProjectIssueState.InReview));

            return !hasLockedChildren;
        }

        private void When(ProjectIssueUnlockedV1 projectIssueUnlocked)
        {
            Tree.FindIssue(projectIssueUnlocked.IssueId).Unlock(projectIssueUnlocked.Lock);
            _issueLocks.Remove(projectIssueUnlocked.IssueId);
        }

        /// <summary>
        /// The root is never removed from the tree, so after Delete the tree still holds the root
        /// node.
        /// </summary>
        private void When(IssueDetachedFromProjectV1 issueDetachedFromProject)
        {
            var issueId = issueDetachedFromProject.IssueId;
            var issue = Tree.FindIssue(issueId);
            var parentIssue = issue.Parent;

            if (!issue.IsRoot)
            {
                parentIssue.RemoveChild(issue);
            }
        }

        public void IssueTitleChanged(Id<Issue> issueId, string title)
        {
            Apply(new ProjectIssueTitleChangedV1(Id, issueId, title));
        }

        private void When(ProjectIssueTitleChangedV1 projectIssueTitleChanged)
        {
            var issueId = projectIssueTitleChanged.IssueId;
            Tree.FindIssue(issueId).Title = projectIssueTitleChanged.Title;
        }

        /// <summary>
        /// Watchers count as participants, so the member list is recomputed.
        /// </summary>
        public void IssueWatchersChanged(Id<Issue> issueId, IReadOnlyCollection<Id<User>> watchers)
        {
            Apply(new IssueWatchersChangedV1(Id, issueId, watchers));

            UpdateProjectMembersList();
        }

        private void When(IssueWatchersChangedV1 issueWatchersChanged)
        {
            var issueId = issueWatchersChanged.IssueId;
            Tree.FindIssue(issueId).Watchers = issueWatchersChanged.Watchers ?? Array.Empty<Id<User>>();
        }

        public void IssueRequesterChanged(Id<Issue> issueId, Id<User> requesterId)
        {
            Apply(new ProjectIssueRequesterChangedV1(Id, issueId, requesterId));

            UpdateProjectMembersList();
        }

        private void When(ProjectIssueRequesterChangedV1 projectIssueRequesterChanged)
        {
            var issueId = projectIssueRequesterChanged.IssueId;
            Tree.FindIssue(issueId).RequesterId = projectIssueRequesterChanged.RequesterId;
        }

        public void IssueAssigneeChanged(Id<Issue> issueId, Id<User> assigneeId)
        {
            Apply(new ProjectIssueAssigneeChangedV1(Id, issueId, assigneeId));
            
            UpdateProjectMembersList();
        }
        
        /// <summary>
        /// Records the same event as IssueAssigneeChanged but does not recompute members.
        /// Membership for a replaced virtual user is handled by VirtualMemberReplaced.
        /// </summary>
        public void VirtualIssueAssigneeReplaced(Id<Issue> issueId, Id<User> assigneeId)
        {
            Apply(new ProjectIssueAssigneeChangedV1(Id, issueId, assigneeId));
        }

        private void When(ProjectIssueAssigneeChangedV1 projectIssueAssigneeChanged)
        {
            var issueId = projectIssueAssigneeChanged.IssueId;
            Tree.FindIssue(issueId).AssigneeId = projectIssueAssigneeChanged.AssigneeId;
        }

        public void IssuePendingAssigneeChanged(Id<Issue> issueId, Id<User>? pendingAssigneeId)
        {
            Apply(new ProjectIssuePendingAssigneeChangedV1(Id, issueId, pendingAssigneeId));
            
            UpdateProjectMembersList();
        }
        
        /// <summary>
        /// Same as IssuePendingAssigneeChanged without the member recomputation.
        /// </summary>
        public void VirtualIssuePendingAssigneeReplaced(Id<Issue> issueId, Id<User>? pendingAssigneeId)
        {
            Apply(new ProjectIssuePendingAssigneeChangedV1(Id, issueId, pendingAssigneeId));
        }

        private void When(ProjectIssuePendingAssigneeChangedV1 projectIssuePendingAssigneeChanged)
        {
            var issueId = projectIssuePendingAssigneeChanged.IssueId;
            Tree.FindIssue(issueId).PendingAssigneeId = projectIssuePendingAssigneeChanged.PendingAssigneeId;
        }

        public void IssueWorkgroupChanged(Id<Issue> issueId, Id<Workgroup>? workgroupId)
        {
            Apply(new ProjectIssueWorkgroupChangedV1(Id, issueId, workgroupId));

            UpdateProjectMembersList();
        }

        private void When(ProjectIssueWorkgroupChangedV1 projectIssueWorkgroupChanged)
        {
            var issueId = projectIssueWorkgroupChanged.IssueId;
            Tree.FindIssue(issueId).WorkgroupId = projectIssueWorkgroupChanged.WorkgroupId;
        }

        /// <summary>
        /// The new state is applied first, so the lock checks below see the tree as it is after the
        /// change. An open or in-review issue locks its parent and, if it has open children, also
        /// locks itself. A resolved issue releases its parent once no sibling is open or in review.
        /// </summary>
        public void IssueStateChanged(Id<User> editorId, Id<Issue> issueId, IssueState issueState)
        {
            var projectIssueState = MapState(issueState);
            Apply(new ProjectIssueStateChangedV2(Id, issueId, projectIssueState));

            var projectIssue = Tree.FindIssue(issueId);
            var parentProjectIssue = projectIssue.Parent;

            if (IsIssueOpenState(projectIssueState))
            {
                if (ShouldLockIssue(parentProjectIssue))
                {
                    LockIssue(editorId, parentProjectIssue);
                }

                if (ShouldLockIssue(projectIssue))
                {
                    var hasOpenedChildren = projectIssue.Children.Any(x => IsIssueOpenState(x.State));

                    if (hasOpenedChildren)
                    {
                        LockIssue(editorId, projectIssue);
                    }
                }
            }
            else if (IsIssueResolvedState(projectIssueState))
            {
                // Example: a parent with children A (resolved) and B (in review) stays locked when
                // A resolves, and is unlocked only once B resolves too.
                if (ShouldUnlockIssue(parentProjectIssue))
                {
                    UnlockIssue(editorId, parentProjectIssue);
                }
            }

            // The root's state drives the project's own state: open reopens the project and
            // resolved closes it. In review leaves the project as it is.
            if (projectIssue.IsRoot)
            {
                switch (projectIssue.State)
                {
                    case ProjectIssueState.Open:
                        Open(editorId);
                        break;
                    case ProjectIssueState.Resolved:
                        Close(editorId);
                        break;
                }
            }
        }

        private void When(ProjectIssueStateChangedV2 projectIssueStateChanged)
        {
            var issueId = projectIssueStateChanged.IssueId;
            Tree.FindIssue(issueId).State = projectIssueStateChanged.State;
        }

        public void IssueDueDateChanged(Id<Issue> issueId, DateOnly? dueDate)
        {
            Apply(new ProjectIssueDueDateChangedV1(Id, issueId, dueDate));
        }

        private void When(ProjectIssueDueDateChangedV1 projectIssueDueDateChanged)
        {
            var issueId = projectIssueDueDateChanged.IssueId;
            Tree.FindIssue(issueId).DueDate = projectIssueDueDateChanged.DueDate;
        }

        public void IssueHelpRequestStateChanged(Id<Issue> issueId, bool isHelpRequested)
        {
            Apply(new ProjectIssueHelpRequestStateChangedV1(Id, issueId, isHelpRequested));
        }

        private void When(ProjectIssueHelpRequestStateChangedV1 projectIssueHelpRequestStateChanged)
        {
            var issueId = projectIssueHelpRequestStateChanged.IssueId;
            Tree.FindIssue(issueId).IsHelpRequested = projectIssueHelpRequestStateChanged.IsHelpRequested;
        }

        public void IssueHasAssigneeInvitationChanged(Id<Issue> issueId, bool hasAssigneeInvitation)
        {
            Apply(new ProjectIssueHasAssigneeInvitationChangedV1(Id, issueId, hasAssigneeInvitation));
        }

        public void When(ProjectIssueHasAssigneeInvitationChangedV1 projectIssueHasAssigneeInvitationChanged)
        {
            var issueId = projectIssueHasAssigneeInvitationChanged.IssueId;
            Tree.FindIssue(issueId).HasAssigneeInvitation = projectIssueHasAssigneeInvitationChanged.HasAssigneeInvitation;
        }

        /// <summary>
        /// Swaps one virtual user for a real one in the member list without touching the tree. The
        /// event reports the virtual user as removed, the real user as added, and the full list
        /// after the swap. Except and Union compare DTOs by their equality.
        /// </summary>
        public void VirtualMemberReplaced(Id<User> virtualUserId, Id<User> realUserId)
        {
            var oldMembers = new List<ProjectMembersChangedV1.ProjectMemberDto>
            {
                new((string)virtualUserId, MemberKind.User)
            };

            var newMembers = new List<ProjectMembersChangedV1.ProjectMemberDto>
            {
                new((string)realUserId, MemberKind.User)
            };

            var currentMembers = _members
                .Select(MapMember)
                .Except(oldMembers)
                .Union(newMembers)
                .ToList();
            
            Apply(new ProjectMembersChangedV1(Id, newMembers, oldMembers, currentMembers));

            ProjectMembersChangedV1.ProjectMemberDto MapMember(ProjectMember member)
            {
                return new ProjectMembersChangedV1.ProjectMemberDto(member.MemberId, member.Kind);
            }
        }
        
        /// <summary>
        /// Pending and Rejected never reach this check as such, because MapState turns both into
        /// Open.
        /// </summary>
        private static bool IsIssueOpenState(ProjectIssueState state)
        {
            return state.In(
                ProjectIssueState.Open,
                ProjectIssueState.InReview
            );
        }

        private static bool IsIssueResolvedState(ProjectIssueState state)
        {
            return state == ProjectIssueState.Resolved;
        }

        /// <summary>
        /// Collects the members from the whole tree and compares them with the stored set. An event
        /// is recorded only if someone joined or left, so repeated calls with no change add nothing
        /// to the stream.
        /// </summary>
        private void UpdateProjectMembersList()
        {
            var visitor = new RecognizeMembersProjectTreeVisitor();
            visitor.Visit(Tree);
            
            var currentMembers = visitor.Members;
            var newMembers = currentMembers
                .Except(_members)
                .Select(MapMember)
                .ToList();
            
            var oldMembers = _members
                .Except(currentMembers)
                .Select(MapMember)
                .ToList();

            if (!newMembers.Any() && !oldMembers.Any()) return;

            var actualMembers = currentMembers
                .Select(MapMember)
                .ToList();
            
            Apply(new ProjectMembersChangedV1(Id, newMembers, oldMembers, actualMembers));

            ProjectMembersChangedV1.ProjectMemberDto MapMember(ProjectMember member)
            {
                return new ProjectMembersChangedV1.ProjectMemberDto(member.MemberId, member.Kind);
            }
        }

        /// <summary>
        /// The stored set is replaced by the full current list, not patched with the added and
        /// removed lists.
        /// </summary>
        private void When(ProjectMembersChangedV1 membersChanged)
        {
            _members.Clear();
            _members.UnionWith(
                membersChanged.CurrentMembers.Select(x => new ProjectMember(x.MemberId, x.MemberKind))
            );
        }

        private void When(ProjectMemberAddedV1 memberAdded)
        {
            _members.Add(
                new ProjectMember(memberAdded.MemberId, memberAdded.MemberKind)
            );
        }

        private void When(ProjectMemberRemovedV1 memberRemoved)
        {
            _members.RemoveWhere(x => x.MemberId == memberRemoved.MemberId);
        }

        /// <summary>
        /// Folds the issue states into the three project states. Pending and Rejected count as
        /// Open, so they lock parents like open issues do. An unknown value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ProjectIssueState MapState(IssueState issueState)
        {
            switch (issueState)
            {
                case IssueState.Open: return ProjectIssueState.Open;
                case IssueState.InReview: return ProjectIssueState.InReview;
                case IssueState.Resolved: return ProjectIssueState.Resolved;
                case IssueState.Pending: return ProjectIssueState.Open;
                case IssueState.Rejected: return ProjectIssueState.Open;

                default: throw new ArgumentOutOfRangeException(nameof(issueState), issueState, null);
            }
        }

        /// <summary>
        /// Removes an issue but keeps its descendants: the whole subtree is detached, then every
        /// descendant is attached again. Direct children of the deleted issue go to its former
        /// parent, and deeper issues go back under their original parents. Example: with P → B → C
        /// → D, deleting B leaves P → C → D.
        /// </summary>
        public void IssueDeleted(Id<User> editorId, Id<Issue> issueId)
        {
            Assert.False<DeletingRootIssueNotAllowed>(Tree.Root.IssueId == issueId, issueId, Id);

            var issue = Tree.FindIssue(issueId);
            Assert.ArgumentNotNull<IssueNotFoundInProject>(issue, issueId, Id);

            var subTree = DetachIssueRecursively(editorId, issueId);
            var stack = new Stack<ProjectIssue>();

            // The subtree root is the deleted issue itself, so only its children are queued.
            foreach (var node in subTree.Root.Children)
            {
                stack.Push(node);
            }

            while (stack.TryPop(out var node))
            {
                Assert.True<IssueAlreadyAttached>(Tree.FindIssue(node.IssueId) == null, node.IssueId, Id);

                foreach (var childrenNode in node.Children)
                {
                    stack.Push(childrenNode);
                }

                // Because a node is popped before its children, its parent has already been
                // reattached when this runs. Each node's sort order is taken from its data as it
                // was before the detach.
                var parentIssueId = node.Parent?.IssueId == subTree.Root.IssueId ? issue.Parent.IssueId : node.Parent.IssueId;
                AttachIssueToTree(editorId, node.GetIssueData(), parentIssueId);
            }
        }
    }
}
