/*
 * Records the point up to which the current user has seen an issue's notifications. A notification
 * id given in the body is used directly. Otherwise the read model is asked for the last
 * notification id as of the given time, or now, and an empty answer ends with 202 and no command.
 * The chosen id and time are then dispatched, and the response is built from the id the send
 * returns.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using TaskManager.Client.Api.IssuesNotifications.Models;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common.ReadModel;
using TaskManager.Application.IssueNotifications;
using TaskManager.Common;
using TaskManager.Domain.IssueNotifications;
using TaskManager.ReadModel.Inbox.Queries;
using UpdateLastSeenNotification = TaskManager.Application.IssueNotifications.UpdateLastSeenNotification;

namespace TaskManager.Client.Api.IssuesNotifications
{
    [Route("issues/{issueId}/notifications")]
    public class IssueNotificationsController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;
        private readonly IReadModel _readModel;

        public IssueNotificationsController(IDispatchCommand commands, IReadModel readModel)
        {
            _commands = commands;
            _readModel = readModel;
        }

        [HttpPut("seen")]
        public async Task<ActionResult> MarkSeen(Id<Issue> issueId, MarkIssueNotificationSeenModel model)
        {
            Id<IssueNotification> notificationId;
            if (model.NotificationId.HasValue)
            {
                notificationId = model.NotificationId.Value;
            }
            else
            {
                // Without LastSeenAt the lookup uses the current application time; for example, an
                // empty body looks up the newest notification as of now.
                var lastNotificationId = await _readModel.Query(new LastNotificationIdQuery(issueId, model.LastSeenAt ?? ApplicationTime.UtcNow));
                if (lastNotificationId == null)
                {
                    return Accepted();
                }

                // The read model hands back the id as a string, so it is parsed into the typed
                // notification id the command needs.
                notificationId = Id<IssueNotification>.Parse(lastNotificationId);
            }

            // The LastSeenAt fallback is evaluated again here, so with no LastSeenAt the SeenAt
            // time is read a second time and can be slightly later than the time used for the
            // lookup.
            var id = await _commands.SendAsync(new UpdateLastSeenNotification
            {
                IssueId = issueId,
                SeenAt = model.LastSeenAt ?? ApplicationTime.UtcNow,
                LastSeenNotificationId = notificationId
            });
            // CommandAccepted, from the base controller, builds the reply from the id the send
            // returned.
            return CommandAccepted(id);
        }
    }
}
