/*
 * Loads the caller's projects as short summaries, optionally narrowed to given project ids and
 * root issue ids, and returns them sorted by title. Owner scoping, filtering and joining of
 * project data run in the database query. The mapping to BasicProjectInfo and the ordering run in
 * memory once the rows arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Projects.Models;
using TaskManager.ReadModel.Projects.Queryable;

namespace TaskManager.ReadModel.Projects;

public class BasicProjectsInfoQuery : IAsyncQuery<IReadOnlyCollection<BasicProjectInfo>>
{
    readonly string[]? _rootIssueIds;
    readonly string[]? _projectIds;

    /// <summary>
    /// Each sequence is copied to an array once, so the caller's sequence is enumerated a single
    /// time and later changes to it don't alter the filter.
    /// </summary>
    public BasicProjectsInfoQuery(IEnumerable<string>? projectIds = null, IEnumerable<string>? rootIssueIds = null)
    {
        if (projectIds != null)
            _projectIds = projectIds.ToArray();

        if (rootIssueIds != null)
            _rootIssueIds = rootIssueIds.ToArray();
    }

    /// <summary>
    /// The WhereIf conditions are false for a null or an empty array, so both count as no filter;
    /// when both arrays are given, a row must match both.
    /// </summary>
    public async Task<IReadOnlyCollection<BasicProjectInfo>> ExecuteAsync(IMaterializedViewsReadContext context)
        => (await QueryableProject.DefaultQuery(context.OwnerUserId, context.Queryable)
                .WhereIf(_projectIds != null && _projectIds.Length > 0, x => _projectIds!.Contains(x.ProjectId))
                .WhereIf(_rootIssueIds != null && _rootIssueIds.Length > 0, x => _rootIssueIds!.Contains(x.IssueId))
                .WithProjectRelatedData(x => x.IssueId, context.OwnerUserId, context.Queryable)
                .ToListAsync())
            .Select(rootIssue => new BasicProjectInfo
            {
                Id = rootIssue.ProjectData.ProjectId,
                IssueId = rootIssue.ProjectData.IssueId,
                Title = rootIssue.ProjectData.Title,
                IsClosed = rootIssue.ProjectData.IsProjectClosed
            })
            .OrderBy(x => x.Title)
            .ToList();
}
