/*
 * Lets the current user dismiss the notification about an assignee invitation. The invitation id
 * from the route and the caller's id go into one command, and an empty response follows once it is
 * sent.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using TaskManager.EventSourcing.Commands;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using Applications = TaskManager.Application.Issues;

#nullable enable
namespace TaskManager.Client.Api.Issues
{
    [Route("issues/assignee-invitations/{invitationId}/notification")]
    public class IssueAssigneeInvitationNotificationsController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;

        public IssueAssigneeInvitationNotificationsController(IDispatchCommand commands)
        {
            _commands = commands;
        }

        /// <summary>
        /// The full route is the class route plus this segment, so the request is PUT
        /// issues/assignee-invitations/{invitationId}/notification/dismissal.
        /// </summary>
        [HttpPut]
        [Route("dismissal")]
        public async Task Dismiss(Id<IssueAssigneeInvitation> invitationId)
        {
            await _commands.SendAsync(new Applications.DismissIssueAssigneeInvitationNotification
            {
                InvitationId = invitationId,
                EditorId = UserId
            });
        }
    }
}
