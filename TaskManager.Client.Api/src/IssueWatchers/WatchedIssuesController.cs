/*
 * Read-only endpoints over the watched-issues read model for the current user: a count, and lists
 * of active or completed issues. Each action runs one query and returns its result unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using TaskManager.Common.ReadModel;
#nullable enable
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queries;

namespace TaskManager.Client.Api.IssueWatchers
{
    [Route("issues/watched")]
    public class WatchedIssuesController : UserSpecificController
    {
        private readonly IReadModel _readModel;

        public WatchedIssuesController(IReadModel readModel)
        {
            _readModel = readModel;
        }

        [HttpGet("count")]
        public async Task<ActionResult> Count()
        {
            var watchIssueCount = await _readModel.Query(new WatchedIssuesCountQuery(UserId));
            return Ok(watchIssueCount);
        }
        
        [HttpGet("active")]
        public async Task<ActionResult> Active()
        {
            // The query takes the caller's id in both of its user positions; only the state
            // argument differs between this action and Completed.
            var issues = await _readModel.Query(new WatchedIssuesQuery(UserId, UserId, WatchedIssuesQuery.WatchIssueState.Active));
            return Ok(issues);
        }

        [HttpGet("completed")]
        public async Task<ActionResult> Completed()
        {
            var issues = await _readModel.Query(new WatchedIssuesQuery(UserId, UserId, WatchedIssuesQuery.WatchIssueState.Completed));
            return Ok(issues);
        }
    }
}
