/*
 * Handles creating, renaming, recoloring and deleting contexts within a workgroup. Each request
 * becomes a command for the command bus, stamped with the current user as creator or editor.
 * Create and rename first run every registered validator for their command type. Create and
 * recolor reject invalid models with 400 before anything else. Create allocates the new context id
 * itself so it can return that id in the 201 response.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Client.Api.WorkgroupContexts.Model;
using TaskManager.Common;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.WorkgroupContexts;

[Route("workgroups/{workgroupId}/contexts")]
public class WorkgroupContextsController(
        IDispatchCommand commands,
        IGenerateWorkgroupContextId idGenerator,
        IEnumerable<IValidateCommand<CreateWorkgroupContext>> createContextValidator,
        IEnumerable<IValidateCommand<SetWorkgroupContextName>> setContextNameValidator)
    : UserSpecificController
{
    [HttpPost]
    public async Task<ActionResult> Create(Id<Domain.Workgroups.Workgroup> workgroupId, CreateWorkgroupContextModel model)
    {
        // This catches a Color outside the StringRange list before any id is generated.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        var contextId = idGenerator.GenerateNext();

        var command = new CreateWorkgroupContext
        {
            Id = contextId,
            WorkgroupId = workgroupId,
            CreatorUserId = UserId,
            Name = model.Name,
            Color = model.Color
        };

        // The return value of Validate is not used, so a validator can stop the request only by
        // throwing. With no validators registered, the command is sent unchecked.
        foreach (var validator in createContextValidator)
        {
            validator.Validate(command);
        }

        await commands.SendAsync(command);

        // Example: workgroup w1 and new id c7 give location workgroups/w1/contexts/c7 and the body
        // { id: "c7" }.
        return new CreatedResult($"workgroups/{workgroupId}/contexts/{contextId}", new
        {
            id = contextId.ToString()
        });
    }

    [HttpPut("{contextId}/name")]
    public async Task SetName(
        Id<Domain.Workgroups.Workgroup> workgroupId,
        Id<WorkgroupContext> contextId,
        SetWorkgroupContextNameModel model)
    {
        var command = new SetWorkgroupContextName
        {
            ContextId = contextId,
            WorkgroupId = workgroupId,
            EditorId = UserId,
            Name = model.Name,
        };

        // Rename has no ModelState check, so these validators are the only checks run before the
        // command is sent.
        foreach (var validator in setContextNameValidator)
        {
            validator.Validate(command);
        }

        await commands.SendAsync(command);
    }

    [HttpPut("{contextId}/color")]
    public async Task<ActionResult> SetColor(
        Id<Domain.Workgroups.Workgroup> workgroupId,
        Id<WorkgroupContext> contextId,
        SetWorkgroupContextColorModel model)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        await commands.SendAsync(new SetWorkgroupContextColor
        {
            ContextId = contextId,
            WorkgroupId = workgroupId,
            EditorId = UserId,
            Color = model.Color
        });

        return Ok();
    }

    [HttpDelete("{contextId}")]
    public async Task DeleteContext(
        Id<Domain.Workgroups.Workgroup> workgroupId,
        Id<WorkgroupContext> contextId)
    {
        // Deletion runs no validators and no model check before dispatch.
        await commands.SendAsync(new DeleteWorkgroupContext
        {
            ContextId = contextId,
            WorkgroupId = workgroupId,
            EditorId = UserId
        });
    }
}
