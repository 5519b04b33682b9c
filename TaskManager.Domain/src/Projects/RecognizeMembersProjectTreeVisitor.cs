/*
 * Gathers every user and workgroup referenced anywhere in a project tree into a set of members.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Projects
{
    public class RecognizeMembersProjectTreeVisitor
    {
        /// <summary>
        /// Empty until Visit runs, and each Visit replaces it.
        /// </summary>
        public IReadOnlyCollection<ProjectMember> Members { get; private set; } = Array.Empty<ProjectMember>();
        public void Visit(ProjectTree tree)
        {
            // The set drops duplicates by member id and kind, so an issue whose requester is also
            // its assignee adds only one member.
            HashSet<ProjectMember> members = new();
            // Using a stack changes only the order in which nodes are visited, not the result.
            Stack<ProjectIssue> issuesToVisit = new Stack<ProjectIssue>();
            issuesToVisit.Push(tree.Root);
            while (issuesToVisit.TryPop(out ProjectIssue? issue))
            {
                members.Add(ProjectMember.ForUser(issue.RequesterId));
                members.Add(ProjectMember.ForUser(issue.AssigneeId));
                if (issue.PendingAssigneeId is not null)
                    members.Add(ProjectMember.ForUser(issue.PendingAssigneeId.Value));
                if (issue.WorkgroupId != null)
                    members.Add(ProjectMember.ForWorkgroup(issue.WorkgroupId.Value));
                members.UnionWith(issue.Watchers.Select(ProjectMember.ForUser));
                
                foreach (var child in issue.Children)
                    issuesToVisit.Push(child);
            }
            Members = members;
        }
    }
}
