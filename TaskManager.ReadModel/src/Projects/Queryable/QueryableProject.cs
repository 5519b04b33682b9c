using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Projects.Queryable;

public static class QueryableProject
{
    /// <summary>
    /// The root row of each of the owner's projects: the row with no parent issue.
    /// </summary>
    public static IQueryable<ProjectDetailsView> DefaultQuery(string ownerUserId, IMaterializedViewsReadContext queryable)
        => queryable.View<ProjectDetailsView>()
            .Where(x => x.OwnerUserId == ownerUserId && x.ParentIssueId == null);
}
