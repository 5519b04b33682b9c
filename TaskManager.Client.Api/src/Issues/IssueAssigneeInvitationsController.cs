/*
 * Accepts or rejects an assignee invitation for the current user. Each is a PUT to its own
 * subroute under the invitation, and each sends one command carrying the invitation id and the
 * caller's id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using Applications = TaskManager.Application.Issues;

#nullable enable
namespace TaskManager.Client.Api.Issues
{
    [Route("issues/assignee-invitations/{invitationId}")]
    public class IssueAssigneeInvitationsController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;

        public IssueAssigneeInvitationsController(IDispatchCommand commands)
        {
            _commands = commands;
        }

        /// <summary>
        /// Combined with the class route this is PUT
        /// issues/assignee-invitations/{invitationId}/acceptance; rejection is the same path ending
        /// in rejection.
        /// </summary>
        [HttpPut]
        [Route("acceptance")]
        public async Task Accept(Id<IssueAssigneeInvitation> invitationId)
        {
            await _commands.SendAsync(new Applications.AcceptIssueAssigneeInvitation
            {
                InvitationId = invitationId,
                EditorId = UserId
            });
        }
        
        [HttpPut]
        [Route("rejection")]
        public async Task Reject(Id<IssueAssigneeInvitation> invitationId)
        {
            // Carries the same two fields as acceptance; only the command type differs.
            await _commands.SendAsync(new Applications.RejectIssueInvitation
            {
                InvitationId = invitationId,
                EditorId = UserId
            });
        }
    }
}
