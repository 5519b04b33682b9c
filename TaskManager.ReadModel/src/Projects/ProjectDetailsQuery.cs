/*
 * Builds one user's view of a project from materialized read views: the project's issue rows, each
 * issue's related data, and per-issue groups of comment reactions, comment mentions and watchers.
 * The project's issue ids drive every related-data query. The results are loaded, joined to the
 * project rows in memory, mapped into items and ordered by parent issue. A project with no rows
 * gives null. Otherwise the closed flag comes from a project row and the hidden flag from the
 * visibility view.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Models;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Projects;

public class ProjectDetailsQuery : IAsyncQuery<ProjectDetails>
{
    /// <summary>
    /// Passed to the issue mapper so that each issue's data is built for this user.
    /// </summary>
    private readonly string _userId;
    private readonly string _projectId;

    public ProjectDetailsQuery(string userId, string projectId)
    {
        _userId = userId;
        _projectId = projectId;
    }

    public async Task<ProjectDetails> ExecuteAsync(IMaterializedViewsReadContext context, ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator)
    {
        // Each project row becomes its issue id under the list name "Project", the input shape the
        // shared issue queries take.
        var issueListAssignations = context.View<ProjectDetailsView>()
            .Where(x => x.ProjectId == _projectId)
            .Select(x => new IssueListAssignation
            {
                IssueId = x.IssueId,
                ListName = "Project"
            });

        var projects = context.View<ProjectDetailsView>()
            .Where(x => x.ProjectId == _projectId);

        // This stays a query here and is only run by the ToListAsync in the join below.
        var issuesRelatedData = Issues.Queryable.Queryable.IssuesRelatedData(context, issueListAssignations);

        // Grouped by issue id, so the mapper below can index each issue's reactions, mentions and
        // watchers by the project row's issue id.
        var groupedByIssueCommentReactions = await IssueComments.Queryable.Queryable.IssuesCommentsReactions(issueListAssignations, context.View<CommentReactionsView>()).ToLookupByIssueIdAsync();
        var groupedByIssueCommentMentions = await IssueComments.Queryable.Queryable.IssuesCommentsMentions(issueListAssignations, context.View<CommentMentionsView>()).ToLookupByIssueIdAsync();
        var groupedByIssuesWatchers = await IssueWatchers.Queryable.Queryable.IssuesWatchers(issueListAssignations, context.View<IssueWatchersView>()).ToLookupByIssueIdAsync();

        // The issues' related data holds collections, which EF cannot left-join; both sides are
        // loaded and joined in memory. GroupJoin with DefaultIfEmpty acts as a left join, so a
        // project row whose issue has no related data still yields an item, with IssueData null.
        var projectItems = (await projects.ToListAsync()).GroupJoin(await issuesRelatedData.ToListAsync(), x => x.IssueId, issue => issue.Issue.Id, (projectItem, il) => new
        {
            projectItem,
            il = il.DefaultIfEmpty()
        })
        .SelectMany(x => x.il, (x, issue) => new
        {
            ProjectData = x.projectItem,
            IssueData = issue
        })
        .Select(projectItem => new ProjectDetails.ProjectDetailsItem
        {
            IssueId = projectItem.ProjectData.IssueId,
            ParentIssueId = projectItem.ProjectData.ParentIssueId,
            SortOrder = projectItem.ProjectData.SortOrder,
            IssueData = projectItem.IssueData.Issue == null ? null : Issues.Mappers.IssueDataMapper.BuildIssueData(_userId, attachmentThumbnailsUrlGenerator, projectItem.IssueData, groupedByIssueCommentReactions[projectItem.ProjectData.IssueId], groupedByIssueCommentMentions[projectItem.ProjectData.IssueId], groupedByIssuesWatchers[projectItem.ProjectData.IssueId])
        })
        .OrderBy(x => x.ParentIssueId)
        .ToList();

        // No rows means the project id matched nothing in the view, so callers get null instead of
        // an empty project.
        if (!projectItems.Any()) return null;

        // projects is still a query, so First sends another synchronous query and uses the flag on
        // the first row returned.
        var isProjectClosed = projects.First().IsProjectClosed;

        // If the project has no visibility row, FirstOrDefaultAsync yields the default value of
        // IsHidden.
        var isPropertyValue = await context.View<ProjectVisibilityView>()
            .Where(x => x.ProjectId == _projectId)
            .Select(x => x.IsHidden)
            .FirstOrDefaultAsync();

        return new(_projectId, projectItems, isProjectClosed, isPropertyValue);
    }
}
