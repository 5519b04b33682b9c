/*
 * Creates, renames and deletes custom sections of a workgroup. Creation generates the section id
 * and timestamp locally, so the 202 response can echo them back alongside the job location.
 * Renaming accepts a JSON Patch document and applies it to an empty edit model. Each replace on
 * /name becomes one command. Every error is collected before the code decides whether to answer
 * 400 or dispatch the whole batch in one call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Exceptions;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Workgroups;
using TaskManager.Client.Api.Workgroups.Models;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;

namespace TaskManager.Client.Api.Workgroups;

[Route("workgroups/{workgroupId}/sections")]
public class WorkgroupSectionsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;
    private readonly IGenerateWorkgroupSectionId _workgroupSectionIds;

    public WorkgroupSectionsController(IDispatchCommand commands, IGenerateWorkgroupSectionId workgroupSectionIds)
    {
        _commands = commands;
        _workgroupSectionIds = workgroupSectionIds;
    }

    /// <summary>
    /// Create workgroup section
    /// </summary>
    [HttpPost]
    public async Task<ActionResult> Create(Id<Workgroup> workgroupId, CreateWorkgroupSectionsModel model)
    {
        // The id and time are fixed here so the response body, {Id, Name, CreatedAt}, shows
        // exactly the values stored in the command.
        var sectionId = _workgroupSectionIds.GenerateNext();
        var utcNow = ApplicationTime.UtcNow;
        
        var commandId = await _commands.SendAsync(new CreateCustomSection
        {
            WorkgroupId = workgroupId,
            SectionId = sectionId,
            Name = model.Name!,
            CreatorUserId = Request.GetUserId(),
            CreatedAt = utcNow
        });

        return CommandAccepted(commandId, new
        {
            Id = sectionId,
            Name = model.Name,
            CreatedAt = utcNow
        });
    }

    /// <summary>
    /// Partial edit workgroup section (JSON Patch)
    /// </summary>
    [HttpPatch("{sectionId}")]
    public async Task<ActionResult> EditSection(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId, [FromBody] JsonPatchDocument<EditWorkgroupSectionsModel> patch)
    {
        // A null document or one with no operations is rejected up front; otherwise an empty
        // command list would be dispatched.
        if (patch is null || patch.Operations.Count == 0)
        {
            ModelState.AddModelError("", "Operations required");
            return BadRequest(ModelState);
        }

        EditWorkgroupSectionsModel target = new();
        try
        {
            // Applying the patch to a fresh model only extracts the requested values. Failures
            // tied to a specific operation become a 400; other patch exceptions propagate.
            patch.ApplyTo(target);
        }
        catch (JsonPatchException ex) when (ex.FailedOperation != null)
        {
            ModelState.AddModelError("", ex.Message);
            return BadRequest(ModelState);
        }

        var commands = new List<ICommand>(capacity: 1);
        for (var i = 0; i < patch.Operations.Count; i++)
        {
            var op = patch.Operations[i];
            // A non-replace operation is recorded as an error, but the loop continues, so its path
            // is still checked. For example, an add on /name still queues a command, yet the
            // invalid model state turns the whole request into a 400.
            if (op.OperationType != OperationType.Replace)
            {
                ModelState.AddModelError($"op[{i}]", $"Unsupported operation: {op.op}");
            }

            var path = op.path;
            if (path == "/name")
            {
                // target.Name holds the last value patched onto it, so two replaces on /name each
                // yield a command carrying that final name.
                if (string.IsNullOrWhiteSpace(target.Name))
                {
                    ModelState.AddModelError($"op[{i}]", $"Name not provided");
                }
                else
                {
                    commands.Add(new SetWorkgroupSectionName
                    {
                        WorkgroupId = workgroupId,
                        SectionId = sectionId,
                        EditorId = Request.GetUserId(),
                        Name = target.Name!,
                        EditedAt = ApplicationTime.UtcNow
                    });
                }
            }
            else
            {
                ModelState.AddModelError($"op[{i}]", $"Unsupported path: {op.path}");
            }
        }

        // An error on any operation blocks the whole batch, so nothing is sent partially.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        var commandId = await _commands.SendAsync(commands);

        return CommandAccepted(commandId);
    }

    /// <summary>
    /// Delete workgroup section
    /// </summary>
    [HttpDelete("{sectionId}")]
    public async Task<ActionResult> DeleteSection(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId)
    {
        var commandId = await _commands.SendAsync(new DeleteWorkgroupSection
        {
            WorkgroupId = workgroupId,
            SectionId = sectionId,
            EditorId = Request.GetUserId(),
            RemovedAt = ApplicationTime.UtcNow
        });

        return CommandAccepted(commandId);
    }
}
