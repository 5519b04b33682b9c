/*
 * Builds specifications that select ProjectDetailsView rows through the nested By factory: by
 * project and issue together, by project only, or by issue only. The combined form carries a
 * ViewId key and a predicate matching both ids. The other two supply a query Expression and an
 * equivalent Filter delegate for in-memory checks.
 */
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers.Specifications;

static class ProjectDetailsViews
{
    public static class By
    {
        /// <summary>
        /// Arguments come in project-then-issue order, the same order used in the ViewId key.
        /// </summary>
        public static IViewByIdSpecification<ProjectDetailsView> ViewId(
            Id<Project> projectId,
            Id<Issue> issueId) => new ProjectsDetailsByViewId(projectId, issueId);

        public static IViewSpecification<ProjectDetailsView> ProjectId(
            Id<Project> projectId) => new ProjectsDetailsByProjectId(projectId);
        public static IViewSpecification<ProjectDetailsView> IssueId(
            Id<Issue> issueId) => new ProjectsDetailsByIssueId(issueId);

    }

    class ProjectsDetailsByViewId : IViewByIdSpecification<ProjectDetailsView>
    {
        readonly Id<Issue> _issueId;
        readonly Id<Project> _projectId;

        public ProjectsDetailsByViewId(Id<Project> projectId, Id<Issue> issueId)
        {
            _issueId = issueId;
            _projectId = projectId;
            // The key is the project id and issue id, each formatted by ToString, joined with a
            // colon. If those give p1 and i9, the key is p1:i9. WorkgroupContextIssuesViews joins
            // with a semicolon instead, so the two key formats are not interchangeable.
            ViewId = new ViewId($"{_projectId}:{issueId}");
        }

        public System.Linq.Expressions.Expression<System.Func<ProjectDetailsView, bool>> Expression =>
            view => view.ProjectId == _projectId.Value && view.IssueId == _issueId.Value;

        public ViewId ViewId { get; }
    }

    class ProjectsDetailsByProjectId : IViewSpecification<ProjectDetailsView>
    {
        readonly Id<Project> _projectId;

        public ProjectsDetailsByProjectId(Id<Project> projectId)
        {
            _projectId = projectId;
        }

        public System.Linq.Expressions.Expression<System.Func<ProjectDetailsView, bool>> Expression =>
            view => view.ProjectId == _projectId.Value;

        /// <summary>
        /// Filter must stay equal to Expression so that database and in-memory matching select the
        /// same views.
        /// </summary>
        public System.Func<ProjectDetailsView, bool> Filter => view => view.ProjectId == _projectId.Value;
    }

    class ProjectsDetailsByIssueId : IViewSpecification<ProjectDetailsView>
    {
        readonly Id<Issue> _issueId;

        public ProjectsDetailsByIssueId(Id<Issue> issueId)
        {
            _issueId = issueId;
        }

        public System.Linq.Expressions.Expression<System.Func<ProjectDetailsView, bool>> Expression =>
            view => view.IssueId == _issueId.Value;

        public System.Func<ProjectDetailsView, bool> Filter => view => view.IssueId == _issueId.Value;
    }
}
