/*
 * Immutable result for one project: its id, closed and hidden flags, and a flat list of tree
 * items. Each item points to its parent through ParentIssueId instead of nesting.
 */
using System.Collections.Generic;
using TaskManager.ReadModel.Issues.Contract;

namespace TaskManager.ReadModel.Projects.Models
{
    public class ProjectDetails
    {
        public ProjectDetails(string id, IReadOnlyCollection<ProjectDetailsItem> tree, bool isClosed, bool isHidden)
        {
            Id = id;
            Tree = tree;
            IsClosed = isClosed;
            IsHidden = isHidden;
        }

        /// <summary>
        /// One node of the project tree. IssueData is nullable, and ProjectsQuery fills it only
        /// when an issue record is present.
        /// </summary>
        public class ProjectDetailsItem
        {
            public string? ParentIssueId { get; set; }
            public string IssueId { get; set; }
            public int SortOrder { get; set; }
            public IssueData? IssueData { get; set; }
        }

        public string Id { get; }
        public IReadOnlyCollection<ProjectDetailsItem> Tree { get; }
        public bool IsClosed { get; }
        public bool IsHidden { get; }
    }
}
