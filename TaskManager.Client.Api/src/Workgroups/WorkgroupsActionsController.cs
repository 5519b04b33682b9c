/*
 * Handles workgroup-level commands: creation, renaming, section ordering, pinning for the calling
 * user, and deletion. Create and rename run every registered validator for their command before
 * dispatch. The validators' outcome is not inspected here, so a validator can stop the request
 * only by throwing. Creation generates the workgroup id and returns it, along with the default
 * section ids, in a 201 response. Section ordering returns a job location, while the other actions
 * answer 202 or an empty 200.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Workgroups;
using TaskManager.Application.WorkgroupsOrders;
using TaskManager.Client.Api.Workgroups.Models;
using TaskManager.Common;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Workgroups;

[Route("workgroups")]
public class WorkgroupsActionsController : UserSpecificController
{
    private readonly IDispatchCommand _commands;
    private readonly IGenerateWorkgroupId _idGenerator;
    
    private readonly IEnumerable<IValidateCommand<CreateWorkgroup>> _createWorkgroupValidators;
    private readonly IEnumerable<IValidateCommand<ChangeWorkgroupName>> _changeWorkgroupNameValidators;

    public WorkgroupsActionsController(
        IDispatchCommand commands,
        IGenerateWorkgroupId idGenerator,
        IGenerateWorkgroupSectionId workgroupSectionIds,
        IEnumerable<IValidateCommand<CreateWorkgroup>> createWorkgroupValidators,
        IEnumerable<IValidateCommand<ChangeWorkgroupName>> changeWorkgroupNameValidators)
    {
        _commands = commands;
        _idGenerator = idGenerator;
        _createWorkgroupValidators = createWorkgroupValidators;
        _changeWorkgroupNameValidators = changeWorkgroupNameValidators;
    }

    [HttpPost]
    public async Task<ActionResult> Create(WorkgroupModel model)
    {
        var id = _idGenerator.GenerateNext();
        // Every new workgroup gets the same predefined default ids for its active and completed
        // sections rather than freshly generated ones.
        var activeSectionId = PredefinedSections.Defaults.ActiveSectionId;
        var completedSectionId = PredefinedSections.Defaults.CompletedSectionId;

        var command = new CreateWorkgroup
        {
            Id = id,
            Name = model.Name!,
            CreatorUserId = UserId,
            AvatarColor = model.AvatarColor,
            UtcNow = ApplicationTime.UtcNow,
            ActiveSectionId = activeSectionId,
            CompletedSectionId = completedSectionId
        };

        // Validators run in the order the enumerable yields them, and all of them run before
        // SendAsync, so nothing is dispatched if one throws.
        foreach (var validator in _createWorkgroupValidators)
        {
            validator.Validate(command);
        }

        await _commands.SendAsync(command);

        // The location is relative, e.g. workgroups/{id}, which matches the route of the query
        // controller's Details action.
        var url = $"workgroups/{id}";

        return Created(url, new
        {
            Id = id.ToString(),
            ActiveSectionId = activeSectionId,
            CompletedSectionId = completedSectionId,
        });
    }

    [HttpPut("{workgroupId}/name")]
    public async Task<ActionResult> ChangeName(Id<Workgroup> workgroupId, WorkgroupModel model)
    {
        var command = new ChangeWorkgroupName
        {
            WorkgroupId = workgroupId,
            EditorId = UserId,
            Name = model.Name!
        };

        foreach (var validator in _changeWorkgroupNameValidators)
        {
            validator.Validate(command);
        }

        await _commands.SendAsync(command);

        return Accepted();
    }

    [HttpPut("{workgroupId}/sectionsOrder")]
    public async Task<ActionResult> SetSectionsOrder(Id<Workgroup> workgroupId, SetWorkgroupSectionsOrderModel model)
    {
        var command = new SetWorkgroupSectionsOrder
        {
            WorkgroupId = workgroupId,
            EditorId = UserId,
            OrderedSections = model.SectionsOrder!
        };

        // Unlike the other actions here, this one passes on the returned command id so the client
        // can follow the job.
        var taskId = await _commands.SendAsync(command);

        return CommandAccepted(taskId);
    }

    [HttpPut("{workgroupId}/pin")]
    public async Task<ActionResult> Pin(Id<Workgroup> workgroupId)
    {
        // Pinning is per owner user: the caller pins the workgroup for themself, stamped with the
        // current application time.
        await _commands.SendAsync(new PinWorkgroup
        {
            WorkgroupId = workgroupId,
            OwnerUserId = UserId,
            PinnedAt = ApplicationTime.UtcNow
        });

        return Accepted();
    }

    [HttpDelete("{workgroupId}/pin")]
    public async Task<ActionResult> Unpin(Id<Workgroup> workgroupId)
    {
        await _commands.SendAsync(new UnpinWorkgroup
        {
            WorkgroupId = workgroupId,
            OwnerUserId = UserId
        });

        return Accepted();
    }

    [HttpDelete("{workgroupId}")]
    public async Task Delete(Id<Workgroup> workgroupId)
    {
        // The action returns no result object, so success is an empty 200 rather than 202.
        await _commands.SendAsync(new DeleteWorkgroup()
        {
            Id = workgroupId,
            EditorUserId = UserId,
            DeletedAt = ApplicationTime.UtcNow
        });
    }
}
