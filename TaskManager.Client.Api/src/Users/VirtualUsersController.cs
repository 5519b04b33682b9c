/*
 * Creates virtual users owned by the current user and returns their user and collaborator ids. The
 * ids come from the request when both are given; otherwise they come from the generators, and the
 * collaborator id is derived from the new user id. A display name already known to the read model
 * short-circuits creation and returns the stored pair, so repeating a request dispatches no second
 * command.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Users.Models;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.Collaborators;

namespace TaskManager.Client.Api.Users;

[Route("users/virtual")]
public class VirtualUsersController : UserSpecificController
{
    private readonly IDispatchCommand _commandsBus;
    private readonly IGenerateUserId _userIds;
    private readonly IGenerateCollaboratorId _collaboratorIds;
    private readonly IWebHostEnvironment _environment;
    private readonly IReadModel _readModel;

    public VirtualUsersController(
            IDispatchCommand commandsBus,
            IReadModel readModel,
            IGenerateUserId userIds,
            IGenerateCollaboratorId collaboratorIds,
            IWebHostEnvironment environment
        )
    {
        _commandsBus = commandsBus;
        _readModel = readModel;
        _userIds = userIds;
        _collaboratorIds = collaboratorIds;
        _environment = environment;
    }

    [HttpPost]
    public async Task<ActionResult> Create(CreateVirtualUserModel model)
    {
        // Both placeholders are overwritten by one of the two branches below.
        Id<User> userId = Id<User>.Unknown;
        Id<Collaborator> collaboratorId = Id<Collaborator>.Unknown;

        if (model.UserId.HasValue && model.CollaboratorId.HasValue)
        {
            userId = model.UserId.Value;
            collaboratorId = model.CollaboratorId.Value;
        }
        else
        {
            // This branch also runs when only one id is supplied. The generated pair is then
            // thrown away by the pairing check below, unless the non-production shortcut has
            // already returned.
            userId = _userIds.GenerateNext();
            collaboratorId = _collaboratorIds.GenerateFor(userId);
        }

        // Outside production, a virtual user whose DisplayName ends with "-na" is not created anywhere.
        if (!_environment.IsProduction() && (model.DisplayName?.EndsWith("-na") ?? false))
        {
            return Created($"users/virtual/{userId}", new
            {
                userId = userId.ToString(),
                collaboratorId = collaboratorId.ToString()
            });
        }

        // The exclusive or is true when exactly one id is present. For example, UserId set and
        // CollaboratorId null gives true ^ false, which is true, so the answer is 400; both or
        // neither pass.
        if (model.UserId.HasValue ^ model.CollaboratorId.HasValue)
        {
            ModelState.AddModelError("", "When one of <userId, collaboratorId> is provided, the second must be provided too");
            return BadRequest(ModelState);
        }

        // When a collaborator with this display name exists, its stored ids are returned with 201.
        // Ids from the request or from the generators are ignored in that case.
        var idPairForNameIfExists = await _readModel.Query(new CollaboratorByDisplayNameQuery(model.DisplayName));
        if (idPairForNameIfExists != null)
        {
            return Created($"users/virtual/{idPairForNameIfExists.UserId}", new
            {
                userId = idPairForNameIfExists.UserId,
                collaboratorId = idPairForNameIfExists.CollaboratorId
            });
        }

        // The current user becomes the owner. The response reports the ids chosen above, not
        // values read back after the command.
        await _commandsBus.SendAsync(new CreateVirtualUser
        {
            Id = userId,
            CollaboratorId = collaboratorId,
            OwnerId = UserId,
            DisplayName = model.DisplayName,
            Email = model.Email,
            AvatarVariant = model.AvatarVariant
        });

        return Created($"users/virtual/{userId}", new
        {
            userId = userId.ToString(),
            collaboratorId = collaboratorId.ToString()
        });
    }
}
