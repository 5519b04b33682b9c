/*
 * Builds a deferred query of watchers for a set of issues and turns its results into a lookup
 * keyed by issue id. IssuesWatchers only composes the query. Nothing runs until
 * ToLookupByIssueIdAsync awaits ToListAsync, and the grouping then happens in memory.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;

namespace TaskManager.ReadModel.IssueWatchers.Queryable
{
    internal static class Queryable
    {
        internal delegate IQueryable<IssueWatcher> IssuesWatchersFunc(
            IQueryable<IssueListAssignation> issuesListsAssignations,
            IQueryable<IssueWatchersView> issuesObservers); 
        
        /// <summary>
        /// Keeps watcher rows whose IssueId appears among the given assignations' ids, passed as a
        /// nested query rather than a loaded list. The assignations' list names play no part.
        /// </summary>
        internal static readonly IssuesWatchersFunc IssuesWatchers =
            ((issues, issueWatchers) =>
                issueWatchers.Where(watcher => issues.Select(issue => issue.IssueId).Contains(watcher.IssueId))
                    .Select(watcher => new IssueWatcher
                    {
                        IssueId = watcher.IssueId,
                        UserId = watcher.WatcherUserId,
                        AddedDate = watcher.AddedDate
                    }));
    }
    
    internal static class IssueWatchersExtensions
    {
        internal static async Task<ILookup<string, IssueWatcher>> ToLookupByIssueIdAsync(
            this IQueryable<IssueWatcher> query)
        {
            // Indexing the resulting lookup with an issue that has no watchers returns an empty
            // sequence rather than throwing.
            return (await query.ToListAsync()).ToLookup(x => x.IssueId);
        }
    }
}
