using System.Linq.Expressions;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Projects.Queryable;

public static class ProjectQueryableExtensions
{
    /// <summary>
    /// Applies the filter only when the condition holds; otherwise the query is returned as is.
    /// </summary>
    public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate)
        => condition ? query.Where(predicate) : query;

    /// <summary>
    /// Joins each item to the owner's project row of the issue that the selector names; an item
    /// whose issue is in no project is left out.
    /// </summary>
    public static IQueryable<ProjectRelatedData> WithProjectRelatedData<T>(this IQueryable<T> query,
        Expression<Func<T, string>> issueId, string ownerUserId, IMaterializedViewsReadContext queryable)
        => query.Join(
            queryable.View<ProjectDetailsView>().Where(x => x.OwnerUserId == ownerUserId),
            issueId,
            project => project.IssueId,
            (_, project) => new ProjectRelatedData { ProjectData = project });
}
