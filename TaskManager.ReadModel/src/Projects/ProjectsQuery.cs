/*
 * Assembles the detailed tree of each requested project for one user. Root rows are selected
 * first, and every item of those projects is gathered through a join. Comments' reactions,
 * mentions and watchers are then loaded for the items' issues into lookups by issue id. Next, the
 * items are combined with issue details, list assignations and visibility, and only live issues
 * owned by the user are kept. The loaded rows are grouped by project in memory, each item's issue
 * data is built from the lookups, and one ProjectDetails is produced per group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Queryable;
using IssueCommentReactionView = TaskManager.ReadModel.IssueComments.Views.CommentReactionsView;
using IssueCommentMentionsView = TaskManager.ReadModel.IssueComments.Views.CommentMentionsView;
using IssueListAssignationView = TaskManager.ReadModel.Issues.Views.IssueListsAssignationsView;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.Projects.Models;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Projects
{
    public class ProjectsQuery : IAsyncQuery<IReadOnlyCollection<ProjectDetails>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectsQuery"/> class.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="projectIds">The project ids to filter by.</param>
        /// <param name="rootIssueIds">The root issue ids to filter by.</param>
        public ProjectsQuery(string userId, IEnumerable<string>? projectIds = null, IEnumerable<string>? rootIssueIds = null)
        {
            // ToArray takes a snapshot of the caller's sequences at construction, so later changes
            // to them do not affect the query.
            _userId = userId;
            if (projectIds != null)
            {
                _projectIds = projectIds.ToArray();
            }

            if (rootIssueIds != null)
            {
                _rootIssueIds = rootIssueIds.ToArray();
            }
        }

        public async Task<IReadOnlyCollection<ProjectDetails>> ExecuteAsync(IMaterializedViewsReadContext context, ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
        {
            // Narrows the view to root rows of the requested projects and root issues. The result
            // stays an IQueryable, so nothing is read yet.
            var projects = FilterProjects(context.View<ProjectDetailsView>(), _projectIds, _rootIssueIds);
            // Expands the selected roots into every row of the same projects, roots included, by
            // joining the full view on ProjectId.
            var projectsItems = SelectProjectItems(projects, context.View<ProjectDetailsView>());

            // Recasts project items as list assignations so that the shared comment and watcher
            // queries, which take assignations, can be reused for project issues.
            var issueData = SelectIssueDataForProjectItems(projectsItems);

            // The three lookups are awaited one after another. Each runs its own database query
            // before the main project query.
            var commentReactionsByIssues = await IssueCommentReactionsQuery.IssuesCommentsReactions(issueData,
                context.View<IssueCommentReactionView>()).ToLookupByIssueIdAsync();

            var commentMentionsByIssues = await IssueCommentMentionsQuery.IssuesCommentMentions(issueData,
                context.View<IssueCommentMentionsView>()).ToLookupByIssueIdAsync();

            var watchersByIssues = await IssueWatchers.Queryable.Queryable.IssuesWatchers(issueData,
                context.View<IssueWatchersView>()).ToLookupByIssueIdAsync();

            // Only rows whose issue exists, belongs to this user and is not deleted survive. A
            // project with no surviving rows is absent from the result. The grouping and mapping
            // after ToListAsync run in memory.
            var projectIssues = (await context.IssueRelatedData(
                    context.View<IssueDetailsView>(),
                    context.View<IssueListAssignationView>(),
                    context.View<ProjectVisibilityView>(),
                    projectsItems
                )
                .Where(
                    x => x.Issue != null
                        && x.Issue.OwnerUserId == _userId
                        && x.Issue.IssueState != IssueState.Deleted
                )
                .Select(projectItem => new
                {
                    projectItem.ProjectId,
                    projectItem.IsProjectClosed,
                    projectItem.IsProjectHidden,
                    ProjectData = projectItem.Project!,
                    IssueData = projectItem
                })
                .ToListAsync())
                .GroupBy(x => x.ProjectId)
                .Select(project =>
                {
                    // OrderBy is stable and puts a null ParentIssueId first, so roots come before
                    // children. For example, parents null, "b", "a", "b" come out as null, "a",
                    // "b", "b". Siblings keep their loaded order, and SortOrder is passed through
                    // for the caller to use.
                    var items = project.Select(projectItem =>
                          new ProjectDetails.ProjectDetailsItem
                          {
                              IssueId = projectItem.ProjectData.IssueId,
                              ParentIssueId = projectItem.ProjectData.ParentIssueId,
                              SortOrder = projectItem.ProjectData.SortOrder,
                              IssueData = projectItem.IssueData.Issue == null ? null : IssueDataMapper.BuildIssueData(
                                  _userId,
                                  attachmentThumbnailsUrlGenerator,
                                  projectItem.IssueData,
                                  commentReactionsByIssues[projectItem.ProjectData.IssueId],
                                  commentMentionsByIssues[projectItem.ProjectData.IssueId],
                                  watchersByIssues[projectItem.ProjectData.IssueId])
                          })
                        .OrderBy(x => x.ParentIssueId)
                        .ToList();
                    // Closed and hidden flags come from the group's first row. Groups always have
                    // at least one row, so First cannot throw here.
                    return new ProjectDetails(project.Key, items, project.First().IsProjectClosed, project.First().IsProjectHidden);
                }).ToList();

            return projectIssues;
        }

        /// <summary>
        /// A null array skips that filter, while an empty array matches nothing. Only rows without
        /// a parent count as project roots.
        /// </summary>
        private static IQueryable<ProjectDetailsView> FilterProjects(IQueryable<ProjectDetailsView> projects, string[] projectIds, string[] rootIssueIds)
        {
            return projects
                .Where(x => x.ParentIssueId == null)
                .Where(x => projectIds == null || projectIds.Contains(x.ProjectId))
                .Where(x => rootIssueIds == null || rootIssueIds.Contains(x.IssueId));
        }

        /// <summary>
        /// If a project had more than one matching root row, each of its items would appear once
        /// per root.
        /// </summary>
        private static IQueryable<ProjectDetailsView> SelectProjectItems(IQueryable<ProjectDetailsView> projects, IQueryable<ProjectDetailsView> projectItems)
        {
            return
                (from pi in projectItems
                    join p in projects on pi.ProjectId equals p.ProjectId
                    select pi);
        }

        /// <summary>
        /// The fixed list name "Project" only gives these synthetic assignations a value. The
        /// watcher query shown here matches on IssueId alone.
        /// </summary>
        private static IQueryable<IssueListAssignation> SelectIssueDataForProjectItems(IQueryable<ProjectDetailsView> projectsItems)
        {
            return projectsItems.Select(x => new IssueListAssignation { IssueId = x.IssueId, ListName = "Project" });
        }
        /// <summary>
        /// Left null when the constructor receives null, which FilterProjects treats as no
        /// restriction.
        /// </summary>
        private readonly string[] _rootIssueIds;
        private readonly string _userId;
        private readonly string[] _projectIds;
    }
}
