/*
 * Accepts a JSON Patch against an issue's review status and turns it into decline or withdraw
 * commands. The patch is first applied to a fresh IssueReviewStatusModel. Each operation is then
 * checked, and a command is queued for every valid one. Errors for all operations are collected in
 * ModelState, and commands are sent only when none were found.
 */
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Exceptions;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Issues;
    
[Route("issues/{id}/review")]
public class IssueReviewController : UserSpecificController
{
    private readonly IDispatchCommand _commands;

    public IssueReviewController(IDispatchCommand commands)
    {
        _commands = commands;
    }

    [HttpPatch]
    public async Task<ActionResult> Patch(Id<Issue> id, [FromBody] JsonPatchDocument<IssueReviewStatusModel> patch)
    {
        if (patch == null || !patch.Operations.Any())
        {
            ModelState.AddModelError("", "Operations required");
            return BadRequest(ModelState);
        }

        var model = new IssueReviewStatusModel();
        try
        {
            // Only a JsonPatchException with a FailedOperation becomes a 400 here, and any other
            // exception propagates.
            patch.ApplyTo(model);
        }
        catch (JsonPatchException e) when (e.FailedOperation != null)
        {
            ModelState.AddModelError("", e.Message);
            return BadRequest(ModelState);
        }

        var commands = new List<ICommand>(patch.Operations.Count);
        for (var i = 0; i < patch.Operations.Count; i++)
        {
            var operation = patch.Operations[i];
            if (operation.OperationType != OperationType.Replace)
            {
                ModelState.AddModelError($"op[{i}]", "Unsupported operation: " + operation.op);
            }
            
            // The expected path is "/status", compared case-sensitively, so "/Status" is rejected.
            if (operation.path != $"/{nameof(IssueReviewStatusModel.Status).ToLowerInvariant()}")
            {
                ModelState.AddModelError($"op[{i}]", "Unsupported path: " + operation.path);
            }

            // model.Status holds the value left after all operations were applied, so each
            // iteration tests that same final value.
            if (string.IsNullOrWhiteSpace(model.Status))
            {
                ModelState.AddModelError($"op[{i}]", "Status not provided");
                continue;
            }
            
            // Matching is ordinal, so "Declined" falls through to the unsupported-status error.
            if (string.Equals(model.Status, "declined", StringComparison.Ordinal))
            {
                commands.Add(new DeclineIssueReview
                {
                    Id = id,
                    EditorId = UserId,
                });
            }
            else if (string.Equals(model.Status, "withdrawn", StringComparison.Ordinal))
            {
                commands.Add(new WithdrawIssueReview
                {
                    Id = id,
                    EditorId = UserId,
                });
            }
            else
            {
                ModelState.AddModelError($"op[{i}]", "Unsupported status: " + model.Status);
            }
        }

        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // All queued commands go out in one call, and the response is 202 Accepted.
        await _commands.SendAsync(commands);
        return Accepted();
    }

}

/// <summary>
/// Patch target whose only property maps to the "/status" path.
/// </summary>
public class IssueReviewStatusModel
{
    public string Status { get; set; }
}
