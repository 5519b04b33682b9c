/*
 * Returns the signed-in user's settings by running UserSettingsQuery for the inherited UserId
 * through the read model and sending the result with 200.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Users;
using TaskManager.ReadModel.Users.Dto;

namespace TaskManager.Client.Api.Users.Current;

[Route("users/current")]
public class CurrentUserController(IReadModel readModel) : UserSpecificController
{
    [HttpGet]
    public async Task<IActionResult> CurrentUser()
    {
        var result = await readModel.Query(new UserSettingsQuery(UserId));

        return Ok(result);
    }
}
