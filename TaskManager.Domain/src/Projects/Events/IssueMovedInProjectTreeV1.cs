/*
 * Records an issue moved in a project's tree to a new parent at a new sort position. The public
 * constructor sets all four values once.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects.Events;

public class IssueMovedInProjectTreeV1 : DomainEvent
{
    public Id<Project> ProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<Issue> NewParentIssueId { get; protected set; }
    /// <summary>
    /// This is the position among the children of NewParentIssueId. The constructor stores it as
    /// given, with no range check.
    /// </summary>
    public int NewSortOrder { get; protected set; }

    protected IssueMovedInProjectTreeV1()
    {
    }

    public IssueMovedInProjectTreeV1(Id<Project> projectId, Id<Issue> issueId, Id<Issue> newParentIssueId, int newSortOrder)
    {
        ProjectId = projectId;
        IssueId = issueId;
        NewParentIssueId = newParentIssueId;
        NewSortOrder = newSortOrder;
    }
}
