/*
 * Sends delegation and reopen commands for an issue. Two actions share the "delegate" route.
 * Delegate is marked for API versions 13.0 and 13.1 and sends DelegateIssue. DelegateV14 has no
 * version attribute and sends DelegateIssueV2, which also carries whether the assignee is a
 * virtual user. Which one answers a request is left to the API versioning setup. Both actions
 * require an assignee or a workgroup id, generate an invitation id before dispatching, and return
 * it in a 202 body.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Issues
{
    [Route("issues/{issueId}/collaboration")]
    public class IssueCollaborationController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;
        /// <summary>
        /// Gives each delegation its invitation id, which is generated before the command is sent.
        /// </summary>
        private readonly IGenerateIssueAssigneeInvitationId _issueAssigneeInvitationIdGenerator;

        public IssueCollaborationController(IDispatchCommand commands, IGenerateIssueAssigneeInvitationId issueAssigneeInvitationIdGenerator)
        {
            _commands = commands;
            _issueAssigneeInvitationIdGenerator = issueAssigneeInvitationIdGenerator;
        }

        [Obsolete]
        [HttpPut, Route("delegate"), ApiVersion("13.0"), ApiVersion("13.1")]
        public async Task<ActionResult> Delegate(Id<Issue> issueId, IssueDelegationModel model)
        {
            // The request passes when an assignee object is present, or a workgroup with a
            // non-null id is. For example, an assignee with only an email passes, but no assignee
            // plus a workgroup with a null Id is rejected. The empty key reports the error at
            // model level.
            if (model.Assignee == null && model?.Workgroup?.Id == null)
            {
                ModelState.AddModelError("", "Assignee or workgroup required");
                return BadRequest(ModelState);
            }

            // Generated up front so the 202 response can hand the id back without reading the
            // invitation back.
            var invitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();

            await _commands.SendAsync(new DelegateIssue
                                      {
                                          IssueId = issueId,
                                          EditorId = UserId,
                                          IssueAssigneeInvitationId = invitationId,
                                          AssigneeId = model.Assignee?.Id,
                                          AssigneeEmailAddress = model.Assignee?.Email,
                                          AssigneeDisplayName = model.Assignee?.DisplayName,
                                          AssigneeOriginalDisplayName = model.Assignee?.OriginalDisplayName,
                                          AssigneeAvatarPath = model.Assignee?.AvatarPath,
                                          AssigneeAvatarVariant = model.Assignee?.AvatarVariant,
                                          WorkgroupId = model.Workgroup?.Id,
                                          WorkgroupSectionId = model.Workgroup?.SectionId
                                      });


            return Accepted(new
                            {
                                InvitationId = invitationId
                            });
        }

        [HttpPut, Route("delegate")]
        public async Task<ActionResult> DelegateV14(Id<Issue> issueId, IssueDelegationModel model)
        {
            if (model.Assignee == null && model?.Workgroup?.Id == null)
            {
                ModelState.AddModelError("", "Assignee or workgroup required");
                return BadRequest(ModelState);
            }

            // Same ordering as the older action: validate, generate the id, dispatch, then return
            // the id.
            var invitationId = _issueAssigneeInvitationIdGenerator.GenerateNext();

            await _commands.SendAsync(new DelegateIssueV2
                                      {
                                          IssueId = issueId,
                                          EditorId = UserId,
                                          IssueAssigneeInvitationId = invitationId,
                                          AssigneeId = model.Assignee?.Id,
                                          AssigneeEmailAddress = model.Assignee?.Email,
                                          AssigneeDisplayName = model.Assignee?.DisplayName,
                                          AssigneeOriginalDisplayName = model.Assignee?.OriginalDisplayName,
                                          AssigneeAvatarPath = model.Assignee?.AvatarPath,
                                          AssigneeAvatarVariant = model.Assignee?.AvatarVariant,
                                          AssigneeIsVirtual = model.Assignee?.IsVirtualUser ?? false,
                                          WorkgroupId = model.Workgroup?.Id,
                                          WorkgroupSectionId = model.Workgroup?.SectionId
                                      });


            return Accepted(new
                            {
                                InvitationId = invitationId
                            });
        }

        [HttpPut, Route("reopen")]
        public async Task Reopen(Id<Issue> issueId)
        {
            // The reopen time comes from the server's application clock at the moment of the
            // request, not from the client. The action returns an empty success.
            await _commands.SendAsync(new ReopenIssue
                                      {
                                          EditorId = UserId,
                                          Id = issueId,
                                          ReopenedAt = ApplicationTime.UtcNow
                                      });
        }
    }
}
