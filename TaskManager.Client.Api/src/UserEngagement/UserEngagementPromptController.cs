/*
 * Lets the current user turn the engagement prompt on or off through a JSON patch, or snooze it
 * until a given time. Each change is sent as a command and answered with 202 Accepted. The patch
 * is first applied to an empty UserEngagementPromptModel to check it and read its values. Each
 * operation is then turned into a command based on the patched model's state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Exceptions;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.UsersEngagement;
using TaskManager.Client.Api.UserEngagement.Models;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.UserEngagement;

[Route("users/current/engagement-prompt")]
public class UserEngagementPromptController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public UserEngagementPromptController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPatch]
    public async Task<ActionResult> Path([FromBody] JsonPatchDocument<UserEngagementPromptModel> patchModel)
    {
        // A null body or a document with no operations is rejected with 400 before anything is
        // applied.
        if (patchModel == null || !patchModel.Operations.Any())
        {
            this.ModelState.AddModelError("", "Operations required");

            return this.BadRequest(this.ModelState);
        }

        var model = new UserEngagementPromptModel();

        // Only patch failures tied to a specific operation become a 400; other JsonPatchExceptions
        // are not caught here.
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
            // Only a replace on "/enabled" yields a command, and other operations or paths add
            // none. The value comes from the patched model, not from the operation. So a document
            // with two such replaces, true then false, produces two TurnOffEngagementPrompt
            // commands, because the model ends with Enabled false.
            if (operation.OperationType == OperationType.Replace)
            {
                if (operation.path == "/enabled")
                {
                    if (model.Enabled)
                    {
                        commands.Add(new TurnOnEngagementPrompt
                        {
                            UserId = this.UserId
                        });
                    }
                    else
                    {
                        commands.Add(new TurnOffEngagementPrompt
                        {
                            UserId = this.UserId
                        });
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

        await _commands.SendAsync(commands);

        return this.Accepted();
    }


    /// <summary>
    /// Sends the snooze time as given, without checking it against the current time.
    /// </summary>
    [HttpPut("snooze")]
    public async Task<ActionResult> Snooze(UserEngagementPromptSnoozeModel model)
    {
        await _commands.SendAsync(new SnoozeEngagementPrompt
        {
            UserId = this.UserId,
            SnoozeUntil = model.SnoozeUntil,
        });

        return this.Accepted();
    }
}
