/*
 * Counts the watcher rows in IssueWatchersView that belong to one user, that is, how many
 * issue-watch entries the user has.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues.Queries
{
    public class WatchedIssuesCountQuery: IAsyncQuery<int>
    {
        private readonly string _watcherUserId;

        public WatchedIssuesCountQuery( string watcherUserId )
        {
            _watcherUserId = watcherUserId;
        }

        public async Task<int> ExecuteAsync( IMaterializedViewsReadContext readContext )
        {
            // The filter and count are translated to SQL and run in the database, so no watcher
            // rows are loaded into memory.
            var watchersCount = await readContext.View<IssueWatchersView>().Where( watcher => watcher.UserId == _watcherUserId )
                .CountAsync();

            return watchersCount;
        }
    }
}
