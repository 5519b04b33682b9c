/*
 * Proposes a user id together with the collaborator id generated for it, and generates a fresh
 * user id when the caller supplies none. The pair is returned as a one-element array of anonymous
 * objects with the properties forUserId and collaboratorId.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.Common;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Collaborators;

[Route("collaborators/ids/available")]
public class CollaboratorsIdsController : UserSpecificController
{
    private readonly IGenerateCollaboratorId _collaboratorIdGenerator;
    private readonly IGenerateUserId _userIdGenerator;

    public CollaboratorsIdsController(
        IGenerateCollaboratorId collaboratorIdGenerator,
        IGenerateUserId userIdGenerator
    )
    {
        _collaboratorIdGenerator = collaboratorIdGenerator;
        _userIdGenerator = userIdGenerator;
    }

    [HttpGet]
    public ActionResult GetAvailableCollaboratorIds([FromQuery] string? forUserId = null)
    {
        // A generated id is turned into its string Value here, so both branches reach Parse below
        // with a string.
        forUserId ??= _userIdGenerator.GenerateNext().Value;
        // The collaborator id is derived from the parsed user id, so the same forUserId goes to
        // the generator each time it is supplied.
        var collaboratorId = _collaboratorIdGenerator.GenerateFor(Id<User>.Parse(forUserId)).Value;
        return Ok(new[] { new { forUserId, collaboratorId } });
    }
}
