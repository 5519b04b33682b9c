/*
 * Serves HTTP reads and writes for collaborators: the GET routes query the read model, while PUT
 * and PATCH turn the request into a command sent through the command dispatcher. Only the by-id
 * lookup maps a null query result to 404. PATCH accepts only JSON Patch "remove" operations on the
 * root path. It collects every violation in ModelState before anything is sent and answers 202
 * once the removal command is dispatched.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Collaborators;
using TaskManager.Client.Api.Collaborators.Models;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Common;

namespace TaskManager.Client.Api.Collaborators;

[Route("collaborators")]
public class CollaboratorDetailsController : UserSpecificController
{
    private readonly IReadModel _readModel;
    private readonly IDispatchCommand _commands;

    public CollaboratorDetailsController(
        IReadModel readModel,
        IDispatchCommand commands
    )
    {
        _readModel = readModel;
        _commands = commands;
    }

    [HttpGet("byUserId")]
    public async Task<ActionResult> DetailsByUserId([FromQuery] Id<User> userId)
    {
        // The query result goes to Ok as it is, with no null check in this action.
        var collaborator = await _readModel.Query(new CollaboratorByUserIdQuery(userId));
        return Ok(collaborator);
    }

    [HttpGet("{collaboratorId}")]
    public async Task<ActionResult> DetailsById(Id<Collaborator> collaboratorId)
    {
        CollaboratorData result =
            await _readModel.Query(new CollaboratorByCollaboratorIdQuery(collaboratorId));
        // A null result means the read model holds no collaborator with this id.
        if (result is not null)
            return Ok(result);
        else
            return NotFound();
    }

    [HttpPut("{userId}")]
    public async Task UpdateCollaborator(Id<User> userId, UpdateCollaboratorModel model)
    {
        // The route's userId names the collaborator being updated, while OwnerUserId comes from
        // the inherited UserId. A missing AdditionalEmails list becomes an empty collection, so
        // the command never carries null there.
        await _commands.SendAsync(new UpdateCollaborator
            {
                UserId = userId,
                AdditionalEmails = model.AdditionalEmails ?? [],
                DisplayName = model.DisplayName,
                OwnerUserId = UserId,
                Email = model.Email
            }
        );
    }

    [HttpPatch("{collaboratorId}")]
    public async Task<ActionResult> Patch(
        Id<Collaborator> collaboratorId,
        [FromBody] JsonPatchDocument<PartialUpdateCollaboratorModel>? patch
    )
    {
        // A request with no body leaves patch null and gets a bare 400 with no error details.
        if (patch is null)
            return BadRequest();

        // An empty operation list is recorded as an error but is not returned at once, so it is
        // reported together with any other errors.
        if (!patch.Operations.Any())
            ModelState.AddModelError("", "Operations required");

        // Only "remove" on "/" passes, which removes the whole collaborator. For example, a
        // "replace" at index 1 adds the error "Unsupported operation: replace" under the key
        // op[1].
        for (var i = 0; i < patch.Operations.Count; i++)
        {
            var patchOperation = patch.Operations[i];
            if (patchOperation.OperationType != OperationType.Remove)
                ModelState.AddModelError($"op[{i}]", "Unsupported operation: " + patchOperation.op);
            else if (patchOperation.path != "/")
                ModelState.AddModelError($"op[{i}]", "Unsupported path: " + patchOperation.path);
        }

        // If any error was recorded, all of them are returned in one 400 and no command is sent.
        if (!ModelState.IsValid)
            return BadRequest(ModelState);

        // However many valid remove operations the patch holds, exactly one RemoveCollaborator
        // command is sent.
        await _commands.SendAsync(new RemoveCollaborator { CollaboratorId = collaboratorId });

        return Accepted();
    }
}
