/*
 * Exposes HTTP endpoints for the issues in a workgroup's sections. The GET actions query the read
 * model and return the results directly. The PUT actions validate the body, then send a command
 * that is stamped with the server time and the caller's UserId. They respond with the command id
 * rather than the updated data. Reads and writes share no state beyond the two injected services.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Workgroups;
using TaskManager.Client.Api.Workgroups.Models;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queries;

namespace TaskManager.Client.Api.Workgroups;

/// <summary>
/// Every action binds workgroupId from this prefix, and each query and command receives it
/// unchanged.
/// </summary>
[Route("workgroups/{workgroupId}/sections")]
public class WorkgroupsSectionsIssuesController : UserSpecificController
{
    /// <summary>
    /// Only the GET actions use this read model; only the PUT actions use the command dispatcher
    /// below.
    /// </summary>
    private readonly IReadModel _readModel;
    private readonly IDispatchCommand _commands;

    public WorkgroupsSectionsIssuesController(IReadModel readModel, IDispatchCommand commands)
    {
        _readModel = readModel;
        _commands = commands;
    }

    /// <summary>
    /// ASP.NET Core routing ranks the literal "active" segment above the {sectionId} parameter, so
    /// "active/issues" reaches this action rather than GetWorkgroupSectionsIssues.
    /// </summary>
    [HttpGet("active/issues")]
    public async Task<ActionResult> GetActiveWorkgroupSectionsIssues(string workgroupId)
    {
        var sections = await _readModel.Query(new IssuesFromActiveSectionsQuery(workgroupId, UserId));
        return Ok(sections);
    }

    [HttpGet("{sectionId}/issues")]
    public async Task<ActionResult> GetWorkgroupSectionsIssues(string workgroupId, string sectionId)
    {
        // The completed section can grow without bound, so only its first 100 issues are returned;
        // other sections return all.
        if ((Id<WorkgroupSection>)sectionId == PredefinedSections.Defaults.CompletedSectionId)
        {
            // Page index 0 with size 100 returns the first hundred issues, entries 1 to 100.
            const int ISSUES_TOP_COUNT = 100;
            var topNIssues = await _readModel.Query(new IssuesFromSelectedSectionQueryPaged(
                workgroupId,
                sectionId,
                UserId,
                pageIndex: 0,
                pageSize: ISSUES_TOP_COUNT));

            return Ok(topNIssues);
        }

        // Any section id other than the completed one, including unknown ids, falls through to
        // this unpaged query.
        var sections = await _readModel.Query(new IssuesFromSelectedSectionQuery(workgroupId, sectionId, UserId));
        return Ok(sections);
    }

    [HttpPut("{sectionId}/issues")]
    public async Task<ActionResult> MoveIssueToSection(string workgroupId, string sectionId, MoveIssueToSectionModel model)
    {
        // Invalid body binding is rejected before any command is queued.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }
        
        // MovedAt comes from ApplicationTime on the server, so the client cannot choose the
        // timestamp.
        var commandId = await _commands.SendAsync(new MoveIssueToSection
        {
            WorkgroupId = workgroupId,
            SectionId = sectionId,
            MovedAt = ApplicationTime.UtcNow!,
            IssueId = model.IssueId,
            EditorUserId = UserId
        });
        
        // The response carries only the id returned by SendAsync, not the moved issue.
        return CommandAccepted(commandId);
    }

    [HttpPut("{sectionId}/issues/order")]
    public async Task<ActionResult> SetSectionIssuesOrder(string workgroupId, string sectionId, SetSectionIssuesOrderModel model)
    {
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // The ordered issue ids are copied into a list for the command; model validation above
        // runs before the null-forgiving access.
        var commandId = await _commands.SendAsync(new SetSectionIssuesOrder
        {
            WorkgroupId = workgroupId,
            SectionId = sectionId,
            SetAt = ApplicationTime.UtcNow!,
            OrderedIssues = model.OrderedIssues!.ToList(),
            EditorUserId = UserId
        });

        return CommandAccepted(commandId);
    }
}
