/*
 * Moves every issue assigned to one user over to another. After checking that both user ids are
 * given, it asks the read model for the source user's assigned issue ids. It then sends one
 * ReassignIssues command carrying that list and the target user's identity details.
 */
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Client.Api.Issues;

[Route("issues/reassignation")]
public class IssuesReassignationController : UserSpecificController
{
    private readonly IDispatchCommand _command;
    private readonly IReadModel _readModel;

    public IssuesReassignationController(IDispatchCommand command, IReadModel readModel)
    {
        _command = command;
        _readModel = readModel;
    }

    [HttpPost]
    public async Task<ActionResult> ReassignIssues(IssuesReassignationModel model)
    {
        // The null-conditional keeps a missing FromUser or ToUser from throwing here. Both checks
        // run, so a request missing both ids reports two errors.
        if (Id.IsUnspecified(model.FromUser?.UserId))
        {
            ModelState.AddModelError("FromUser.UserId", "Value required");
        }
        if (Id.IsUnspecified(model.ToUser?.UserId))
        {
            ModelState.AddModelError("ToUser.UserId", "Value required");
        }

        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // The id list is a snapshot taken now, and the command receives those ids rather than
        // resolving them itself.
        var issues = await _readModel.Query(new UserAssignedIssuesIdsQuery(model.FromUser.UserId));

        await _command.SendAsync(new ReassignIssues
        {
            FromUser = model.FromUser.UserId,
            ToUserId = model.ToUser.UserId,
            ToUserEmail = model.ToUser.Email,
            ToUserAvatarPath = model.ToUser.AvatarPath,
            ToUserAvatarVariant = model.ToUser.AvatarVariant,
            ToUserDisplayName = model.ToUser.DisplayName,
            ToUserOriginalDisplayName = model.ToUser.OriginalDisplayName,
            IssuesIds = issues.Select(x => new Id<Domain.Issues.Issue>(x)).ToList()
        });

        return Accepted();
    }
}
