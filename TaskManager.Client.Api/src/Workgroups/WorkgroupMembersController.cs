/*
 * Manages workgroup membership over HTTP: adding a member, removing one, and handing a member's
 * issues to a substitute. Adds go through the regular command dispatcher, while removal and
 * reassignment go through the background-operation dispatcher. Each successful action answers 202
 * Accepted with no job location. Two add handlers share the same routes. The older one carries
 * ApiVersion 13.0 and 13.1 and is marked obsolete.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Workgroups;
using TaskManager.Client.Api.Infrastructure;
using TaskManager.Client.Api.Workgroups.Models;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Workgroups;

[Route("workgroups/{workgroupId}/members")]
public class WorkgroupMembersController : UserSpecificController
{
    private readonly IDispatchCommand _commands;
    private readonly IDispatchCommandsForBackgroundOperation _backgroundOperationCommands;

    public WorkgroupMembersController(IDispatchCommand commands, IDispatchCommandsForBackgroundOperation backgroundOperationCommands)
    {
        _commands = commands;
        _backgroundOperationCommands = backgroundOperationCommands;
    }

    [HttpPut("coworkers")]
    [HttpPut("guests")]
    [ApiVersion("13.0")]
    [ApiVersion("13.1")]
    [Obsolete]
    public async Task<ActionResult> AddMember(Id<Workgroup> workgroupId, AddWorkgroupMemberModel model)
    {
        // A missing member is rejected with 400 and a model-state error under an empty key before
        // any command is built.
        if (model.Member is null)
        {
            ModelState.AddModelError("", "Member required");
            return BadRequest(ModelState);
        }
        
        // Both the coworkers and guests routes land here and build the same command, so the path
        // segment does not change what is sent.
        var cmd = new AddWorkgroupCoworker
        {
            WorkgroupId = workgroupId,
            MemberId = model.Member.UserId,
            MemberEmailAddress = model.Member?.Email,
            MemberDisplayName = model.Member?.DisplayName,
            MemberOriginalDisplayName = model.Member?.OriginalDisplayName,
            MemberAvatarPath = model.Member?.AvatarPath,
            MemberAvatarVariant = model.Member?.AvatarVariant,
            EditorId = UserId
        };

        await _commands.SendAsync(cmd);

        return Accepted();
    }
    
    [HttpPut("coworkers")]
    [HttpPut("guests")]
    public async Task<ActionResult> AddMemberV14(Id<Workgroup> workgroupId, AddWorkgroupMemberModel model)
    {
        if (model.Member is null)
        {
            ModelState.AddModelError("", "Member required");
            return BadRequest(ModelState);
        }
        
        // Differs from the older handler only by sending the V2 command. That command also carries
        // whether the member is a virtual user, which defaults to false when the model gives no
        // value.
        var cmd = new AddWorkgroupCoworkerV2
        {
            WorkgroupId = workgroupId,
            MemberId = model.Member.UserId,
            MemberEmailAddress = model.Member?.Email,
            MemberDisplayName = model.Member?.DisplayName,
            MemberOriginalDisplayName = model.Member?.OriginalDisplayName,
            MemberAvatarPath = model.Member?.AvatarPath,
            MemberAvatarVariant = model.Member?.AvatarVariant,
            MemberIsVirtual = model.Member?.IsVirtualUser ?? false,
            EditorId = UserId
        };

        await _commands.SendAsync(cmd);

        return Accepted();
    }
    
    [HttpDelete("{memberUserId}")]
    public async Task<ActionResult> RemoveMember(Id<Workgroup> workgroupId, Id<User> memberUserId)
    {
        var command = new RemoveWorkgroupMember
        {
            WorkgroupId = workgroupId,
            MemberId = memberUserId,
            EditorId = UserId
        };

        // Removal goes through the background-operation dispatcher rather than the direct one, and
        // the response carries no job location.
        await _backgroundOperationCommands.SendAsync(command);
        
        return Accepted();
    }
    
    [HttpPut("{memberUserId}/substitution")]
    public async Task<ActionResult> ReassignMemberIssues(Id<Workgroup> workgroupId, Id<User> memberUserId, ReassignMemberIssuesModel model)
    {
        // The member whose issues move is taken from the route; the substitute is taken from the
        // body.
        var command = new ReassignWorkgroupMemberIssues
        {
            WorkgroupId = workgroupId,
            MemberId = memberUserId,
            EditorId = UserId,
            SubstitutionMemberId = model.SubstitutionMemberId
        };

        await _backgroundOperationCommands.SendAsync(command);
        
        return Accepted();
    }
}
