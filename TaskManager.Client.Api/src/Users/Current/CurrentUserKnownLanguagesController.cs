/*
 * Stores a language the current user knows by sending SaveUserKnownLanguage with the inherited
 * UserId, answering 200 once the command bus has taken it.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Users.Models;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Users.Current;

[Route("users/current/knownlanguages")]
public class CurrentUserKnownLanguagesController(IDispatchCommand commandsBus) : UserSpecificController
{
    [HttpPut]
    public async Task<ActionResult> Save(UserKnownLanguageModel model)
    {
        await commandsBus.SendAsync(new SaveUserKnownLanguage(UserId, model.Language));

        return Ok();
    }
}
