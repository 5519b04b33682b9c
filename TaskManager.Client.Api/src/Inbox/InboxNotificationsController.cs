/*
 * Turns inbox dismissal requests into DismissIssueNotifications commands. Each action first asks
 * the read model which issue notifications stand behind the given inbox items or comment events.
 * It then sends commands stamped with the current user's id. Every action answers 202 Accepted,
 * even when the lookup finds nothing and no command, or an empty list of commands, is sent.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.IssueNotifications;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Client.Api.Inbox.Models;
using TaskManager.ReadModel.Inbox.Queries;

namespace TaskManager.Client.Api.Inbox
{
    [Route("inbox/notifications")]
    public class InboxNotificationsController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;
        private readonly IReadModel _readModel;

        public InboxNotificationsController(IDispatchCommand commands, IReadModel readModel)
        {
            _commands = commands;
            _readModel = readModel;
        }

        [HttpPut("dismissed")]
        public async Task<ActionResult> DismissNotifications(DismissNotificationsModel model)
        {
            // Inbox item ids are resolved to notification ids paired with their issues, then
            // grouped so that one command is built per issue. For example, n1 and n2 on issue A
            // and n3 on issue B yield two commands, A with [n1, n2] and B with [n3], passed
            // together in one SendAsync call.
            var ids = await _readModel.Query(new IssueNotificationsIdsByInboxItemsIdsQuery(model.Ids));
            await _commands.SendAsync(
                ids.GroupBy(x => x.IssueId).Select(x => new DismissIssueNotifications {
                    UserId = UserId,
                    IssueId = (Id<Issue>)x.Key,
                    NotificationsIds = x.Select(y => new Id<IssueNotification>(y.Id)).ToArray()
                }).ToList()
            );
            return Accepted();
        }

        [HttpPut("{id}/dismissals")]
        public async Task<ActionResult> Dismiss(string id)
        {
            // This uses the same per-issue grouping as the bulk dismissal, but only for the
            // notifications behind the single inbox item named in the route.
            var ids = await _readModel.Query(new IssueNotificationsIdsByInboxItemIdQuery(id));
            await _commands.SendAsync(
                ids.GroupBy(x => x.IssueId).Select(x => new DismissIssueNotifications {
                    UserId = UserId,
                    IssueId = (Id<Issue>)x.Key,
                    NotificationsIds = x.Select(y => new Id<IssueNotification>(y.Id)).ToArray()
                }).ToList()
            );
            return Accepted();
        }

        [HttpDelete("commentReceived")]
        public async Task<ActionResult> DismissCommentReceived([FromQuery] Id<Issue> issueId, [FromQuery] Id<Comment> commentId)
        {
            var issueNotification = await _readModel.Query(new CommentReceivedInboxItemByCommentIdQuery(issueId.Value, commentId.Value));

            // A null result means there is no matching comment-received item, so nothing is
            // dismissed and the request still returns Accepted.
            if(issueNotification is not null)
                await _commands.SendAsync(new DismissIssueNotifications { UserId = UserId, IssueId = (Id<Issue>)issueNotification.IssueId, NotificationsIds = new[] { (Id<IssueNotification>)issueNotification.Id } });

            return Accepted();
        }

        [HttpDelete("commentReactionAdded")]
        public async Task<ActionResult> DismissCommentReactionAdded([FromQuery] Id<Issue> issueId, [FromQuery] Id<Comment> commentId, [FromQuery] string reactionType, [FromQuery] Id<User> reactionUserId)
        {
            // The lookup also keys on reaction type and reacting user, so only the inbox item for
            // that one reaction is dismissed.
            var issueNotification = await _readModel.Query(new CommentReactionAddedInboxItemByCommentIdQuery(issueId.Value, commentId.Value, reactionType, reactionUserId.Value));

            if(issueNotification is not null)
                await _commands.SendAsync(new DismissIssueNotifications { UserId = UserId, IssueId = (Id<Issue>)issueNotification.IssueId, NotificationsIds = new[] { (Id<IssueNotification>)issueNotification.Id } });

            return Accepted();
        }
    }
}
