using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;

namespace TaskManager.ReadModel.IssueWatchers.Queryable;

/// <summary>
/// The watchers queryable of <see cref="Queryable"/> called on the issues' assignations.
/// </summary>
internal static class QueryableExtensions
{
    internal static IQueryable<IssueWatcher> IssuesWatchers(this IQueryable<IssueListAssignation> issues,
        IQueryable<IssueWatchersView> issuesObservers)
        => Queryable.IssuesWatchers(issues, issuesObservers);
}
