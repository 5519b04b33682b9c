using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Projects.Models;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.Projects;

/// <summary>
/// Basic details of the caller's projects, optionally narrowed by project or root issue ids.
/// </summary>
public class BasicProjectsInfoQuery : IAsyncQuery<IReadOnlyCollection<BasicProjectInfo>>
{
    readonly string[]? _rootIssueIds;
    readonly string[]? _projectIds;

    public BasicProjectsInfoQuery(IEnumerable<string>? projectIds = null, IEnumerable<string>? rootIssueIds = null)
    {
        // Inputs are copied into arrays once so the filters see a fixed list even if the caller's
        // sequence changes.
        if (projectIds != null)
            _projectIds = projectIds.ToArray();

        if (rootIssueIds != null)
            _rootIssueIds = rootIssueIds.ToArray();
    }

    public async Task<IReadOnlyCollection<BasicProjectInfo>> ExecuteAsync(IMaterializedViewsReadContext context)
        => (await context.View<ProjectDetailsView>()
                .Where(x => x.ParentIssueId == null)
                .Where(x => _projectIds == null || _projectIds.Length == 0 || _projectIds.Contains(x.ProjectId))
                .Where(x => _rootIssueIds == null || _rootIssueIds.Length == 0 || _rootIssueIds.Contains(x.IssueId))
                .ToListAsync())
            .Select(rootIssue => new BasicProjectInfo
            {
                Id = rootIssue.ProjectId,
                IssueId = rootIssue.IssueId,
                Title = rootIssue.Title,
                IsClosed = rootIssue.IsProjectClosed
            })
            .OrderBy(x => x.Title)
            .ToList();
}
