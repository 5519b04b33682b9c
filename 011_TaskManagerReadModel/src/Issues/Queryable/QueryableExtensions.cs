using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Issues.Queryable;

/// <summary>
/// The queryables of <see cref="Queryable"/> called on their first argument.
/// </summary>
internal static class QueryableExtensions
{
    internal static IQueryable<IssueDetailsView> NotLockedIssues(this IQueryable<IssueDetailsView> issues,
        IQueryable<ProjectDetailsView> projectDetails)
        => Queryable.NotLockedIssues(issues, projectDetails);

    internal static IQueryable<IssueListAssignation> SelectedWorkgroupIssues(this IQueryable<IssueDetailsView> issues,
        string workgroupId, string[] issuesIds)
        => Queryable.SelectedWorkgroupIssues(issues, workgroupId, issuesIds);

    internal static IQueryable<IssueRelatedData> IssuesRelatedData(this IMaterializedViewsReadContext readContext,
        IQueryable<IssueListAssignation> issuesListsAssignations)
        => Queryable.IssuesRelatedData(readContext, issuesListsAssignations);
}
