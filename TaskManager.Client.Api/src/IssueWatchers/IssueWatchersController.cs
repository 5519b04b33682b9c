/*
 * Adds and removes watchers on an issue by dispatching application commands. The issue id comes
 * from the route and the editing user is read from the request. Both actions answer 202 Accepted
 * with no body once the send has completed. Only adding validates a body.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using TaskManager.Client.Api.IssueWatchers.Models;
using TaskManager.EventSourcing.Commands;
#nullable enable
using Applications = TaskManager.Application.IssueWatchers;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Common;
using TaskManager.Identity;

namespace TaskManager.Client.Api.IssueWatchers
{
    [Route("issues/{issueId}/watchers")]
    public class IssueWatchersController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;

        public IssueWatchersController(IDispatchCommand commands)
        {
            _commands = commands;
        }

        [HttpPost]
        public async Task<ActionResult> Add(string issueId, AddWatcherModel model)
        {
            // An invalid body, including one with no Watcher since that property is Required, gets
            // a 400 and nothing is sent.
            if (ModelState.IsValid is false)
            {
                return BadRequest(ModelState);
            }

            // The watcher's fields are copied one to one from the model into the command's nested
            // watcher object.
            await _commands.SendAsync<Applications.AddIssueWatcher>(new Applications.AddIssueWatcher
            {
                IssueId = issueId,
                EditorUserId = Request.GetUserId(),
                Watcher = new()
                {
                    UserId = model.Watcher.UserId,
                    Email = model.Watcher.Email,
                    DisplayName = model.Watcher.DisplayName,
                    OriginalDisplayName = model.Watcher.OriginalDisplayName,
                    AvatarPath = model.Watcher.AvatarPath,
                    AvatarVariant = model.Watcher.AvatarVariant
                }
            });
            return Accepted();
        }

        [HttpDelete("{watcherUserId}")]
        public async Task<ActionResult> Remove(string issueId, string watcherUserId)
        {
            // Removal takes no body; the watcher is named by the last route segment, and the
            // caller by the request.
            await _commands.SendAsync<Applications.RemoveIssueWatcher>(new Applications.RemoveIssueWatcher
            {
                IssueId = issueId,
                EditorUserId = Request.GetUserId(),
                WatcherUserId = watcherUserId
            });
            return Accepted();
        }
    }
}
