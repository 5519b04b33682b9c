/*
 * Wraps a ProjectIssue root and offers lookups over the whole tree. Both lookups walk the tree
 * breadth-first with a queue.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects
{
    public class ProjectTree
    {
        public ProjectIssue Root { get; }

        public ProjectTree(ProjectIssueData issue)
        {
            Root = new ProjectIssue(issue);
        }

        /// <summary>
        /// Returns the first node with a matching id in breadth-first order, or null when no node
        /// matches.
        /// </summary>
        public ProjectIssue? FindIssue(Id<Issue> issueId)
        {
            Queue<ProjectIssue> issues = new Queue<ProjectIssue>();
            issues.Enqueue(Root);
            while (issues.TryDequeue(out ProjectIssue? foundIssue))
            {
                if (foundIssue.IssueId == issueId) return foundIssue;
                foreach (var child in foundIssue.Children)
                {
                    issues.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the nodes level by level and then reverses the list, so every child comes
        /// before its parent. For a root R with children A and B, where A has child C, the result
        /// is C, B, A, R.
        /// </summary>
        public IReadOnlyList<ProjectIssue> GetAllIssuesDepthFirst()
        {
            List<ProjectIssue> result = new();
            Queue<ProjectIssue> issues = new Queue<ProjectIssue>();
            issues.Enqueue(Root);
            while (issues.TryDequeue(out ProjectIssue? foundIssue))
            {
                result.Add(foundIssue);
                foreach (var child in foundIssue.Children)
                {
                    issues.Enqueue(child);
                }
            }

            result.Reverse();
            return result;
        }
    }
}
