/*
 * Toggles the current user's AI issue emoji feature through a JSON patch on
 * "users/current/settings/ai-issue-emoji". It follows the same steps as the engagement prompt
 * patch. Empty documents are rejected, the patch is applied to a fresh AiIssueEmojiFeatureModel,
 * and each replace of "/enabled" becomes an enable or disable command built from the patched
 * value. The commands are then sent together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch.Exceptions;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Client.Api.Users.Current.Models;

namespace TaskManager.Client.Api.Users.Current;

[Route("users/current/settings")]
public class CurrentUserSettingsController : UserSpecificController
{
    private readonly IDispatchCommand _commandsBus;

    public CurrentUserSettingsController(
        IDispatchCommand commandsBus)
    {
        _commandsBus = commandsBus;
    }

    [HttpPatch("ai-issue-emoji")]
    public async Task<ActionResult> Patch([FromBody]Microsoft.AspNetCore.JsonPatch.JsonPatchDocument<AiIssueEmojiFeatureModel> patchModel)
    {
        // A null body or an empty operation list returns 400 with "Operations required".
        if (patchModel == null || !patchModel.Operations.Any())
        {
            this.ModelState.AddModelError("", "Operations required");

            return this.BadRequest(this.ModelState);
        }

        var model = new AiIssueEmojiFeatureModel();

        // Patch failures that name a failed operation become a 400 carrying the exception message;
        // other JsonPatchExceptions are not caught here.
        try
        {
            patchModel.ApplyTo(model);
        }
        catch (JsonPatchException exception)
        when (exception.FailedOperation != null)
        {
            this.ModelState.AddModelError("", exception.Message);

            return this.BadRequest(this.ModelState);
        }

        var commands = new List<ICommand>(patchModel.Operations.Count);
        for (int i = 0; i < patchModel.Operations.Count; ++i)
        {
            var operation = patchModel.Operations[i];
            if (operation.OperationType == OperationType.Replace)
            {
                // The command reflects the model after all operations have been applied, not the
                // value of this one operation. So every replace of "/enabled" in one document
                // sends the same command.
                if (operation.path == "/enabled")
                {
                    if (model.Enabled)
                    {
                        commands.Add(new EnableAiIssueEmojiFeature(this.UserId));
                    }
                    else
                    {
                        commands.Add(new DisableAiIssueEmojiFeature(this.UserId));
                    }
                }
                else
                {
                    this.ModelState.AddModelError($"op[{i}]", "Unsupported path: " + operation.path);
                }
            }
            else
            {
                this.ModelState.AddModelError($"op[{i}]", "Unsupported operation: " + operation.op);
            }
        }
            
        await _commandsBus.SendAsync(commands);

        return this.Accepted();
    }
}
