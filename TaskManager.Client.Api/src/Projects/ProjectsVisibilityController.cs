/*
 * Hides or shows a project through PUT projects/hidden and PUT projects/visible. Each action
 * builds a command from the body's project id, records the caller from the request as editor,
 * dispatches it, and answers with the command id it gets back.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Projects;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;

namespace TaskManager.Client.Api.Projects;

[Route("projects")]
public class ProjectsVisibilityController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public ProjectsVisibilityController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPut("hidden")]
    public async Task<ActionResult> HideProject(Models.ChangeProjectVisibilityModel model)
    {
        // The editor comes from the request, not from the body, because the body carries only the
        // project id.
        var commandId = await _commands.SendAsync(new HideProject
        {
            ProjectId = model.Id,
            EditorUserId = Request.GetUserId()
        });

        // The response carries the id returned by SendAsync, so a client can refer to this command
        // later.
        return CommandAccepted(commandId);
    }

    [HttpPut("visible")]
    public async Task<ActionResult> MarkProjectVisible(Models.ChangeProjectVisibilityModel model)
    {
        var commandId = await _commands.SendAsync(new MarkProjectAsVisible
        {
            ProjectId = model.Id,
            EditorUserId = Request.GetUserId()
        });

        // Mirrors HideProject and differs only in the command type, so any change to one action
        // should be applied to both.
        return CommandAccepted(commandId);
    }
}
