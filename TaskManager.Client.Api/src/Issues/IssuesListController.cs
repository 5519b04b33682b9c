/*
 * Reads and reorders the current user's issue lists. Queries go through the read model. The active
 * view takes the lists to include from the request or, when none are given, from the user's
 * management mode, while the resolved and completed views are paged or filtered queries. Moving
 * issues to the soon, tomorrow, today or later list sends one command per issue in a single batch,
 * and list ordering is stored with a SetIssuesOrder command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queries;
using TaskManager.ReadModel.IssuesManagementModes;
using TaskManager.ReadModel.IssuesManagementModes.Dto;

namespace TaskManager.Client.Api.Issues;

[Route("issues")]
public class IssuesListController : UserSpecificController
{
    private readonly IReadModel _readModel;
    private readonly IDispatchCommand _commands;

    public IssuesListController(IReadModel readModel, IDispatchCommand commandsBus)
    {
        _readModel = readModel;
        _commands = commandsBus;
    }

    [HttpGet("active")]
    public async Task<ActionResult> GetList([FromQuery]string currentLists)
    {
        var managementModeData = await _readModel.Query(new IssuesManagementModeQuery(UserId));
        // Parsing ignores case but throws if the stored mode names no ManagementMode member.
        var managementMode = Enum.Parse<ManagementMode>(managementModeData.CurrentManagementMode, true);

        // Commas and semicolons both separate names and empty entries are dropped. For example,
        // "today;;my-issues" becomes ["today", "MyIssues"] after mapping.
        var includedLists = BuildIncludedLists(currentLists?.Split(new[] {',', ';'}, StringSplitOptions.RemoveEmptyEntries), managementMode);
        // The default lists already exclude Resolved, so this rejects only a name the caller
        // supplied, matched without regard to case.
        if(includedLists.Any(x => string.Equals(x, "Resolved", StringComparison.OrdinalIgnoreCase)))
        {
            return BadRequest("Cannot return resolved issues in active list");
        }

        var model = await _readModel.Query(new IssuesGroupedByListQuery(UserId, includedLists));

        return Ok(model);
    }
    
    [HttpGet("resolved")]
    public async Task<ActionResult> GetResolvedIssuesData([FromQuery]int pageIndex = 0)
    {
        // Pages hold 100 issues, so a pageIndex of 2 skips 200 and takes the next 100.
        var model = await _readModel.Query(new ResolvedIssuesQuery(UserId, true, pageIndex * 100, 100));
        return Ok(model);
    }
    
    [HttpGet("resolved/today")]
    public async Task<ActionResult> GetResolvedTodayIssuesData()
    {
        var model = await _readModel.Query(new ResolvedTodayIssuesQuery(UserId));
        return Ok(model);
    }

    /// <summary>
    /// Defaults for the active view are each mode's lists minus Resolved, built once for the class.
    /// </summary>
    private static readonly string[] SimpleManagementModeActiveLists = IssuesListsVisibility.SimpleModeLists
        .Except(new[] { "Resolved" })
        .ToArray();

    private static readonly string[] AdvancedManagementModeActiveLists = IssuesListsVisibility.AdvancedModeLists
        .Except(new []{ "Resolved" })
        .ToArray();

    [HttpGet, Route("completed")]
    public async Task<ActionResult> GetCompletedIssuesData([FromQuery]string requestedBy = null, [FromQuery] string assignedTo = null, [FromQuery] string inWorkgroup = null, [FromQuery] string taggedAs = null)
    {
        // A workgroup filter switches to the workgroup query, which is the only query given
        // taggedAs. Otherwise the first 100 resolved issues are returned, filtered by assignee and
        // requester.
        if (inWorkgroup != null)
        {
            var workgroupCompletedItems = await _readModel.Query(new WorkgroupCompletedIssuesListQuery(UserId, inWorkgroup, false, 0, assignedTo: assignedTo, requestedBy: requestedBy, taggedAs: taggedAs));
            return Ok(workgroupCompletedItems);
        }
        var items = await _readModel.Query(new ResolvedIssuesQuery(UserId, false, 0, 100,assignedTo: assignedTo, requestedBy: requestedBy));
        return Ok(items);
    }

    static string[] BuildIncludedLists(string[] lists, ManagementMode managementMode)
    {
        if (lists == null || lists.Any() == false)
        {
            // Any mode other than Advanced or Simple throws.
            return managementMode switch
            {
                ManagementMode.Advanced => AdvancedManagementModeActiveLists,
                ManagementMode.Simple => SimpleManagementModeActiveLists,
                _ => throw new ArgumentOutOfRangeException(nameof(managementMode), managementMode, null)
            };
        }

        string MapListName(string listName)
        {
            // The comparison ignores case, so "My-Issues" also maps to MyIssues. Every other name
            // passes through unchanged, and the defaults above skip this mapping.
            if (listName.ToLowerInvariant() == "my-issues")
            {
                return "MyIssues";
            }
            return listName;
        }
        return lists.Select(MapListName).ToArray();
    }

    [HttpPut]
    [Route("soon")]
    public async Task<ActionResult> MoveIssueToSoon(List<MoveIssueToListModel> model)
    {
        // ApplicationTime.UtcNow is read for each item while ToList runs, and the whole list is
        // sent in one SendAsync call.
        await _commands.SendAsync(
            model.Select(x => new MoveIssueToSoon()
            {
                EditorId = UserId,
                IssueId = x.Id,
                MovedAt = ApplicationTime.UtcNow
            }).ToList()
        );

        return Accepted();
    }

    [HttpPut]
    [Route("tomorrow")]
    public async Task<ActionResult> MoveIssueToTomorrow(List<MoveIssueToListModel> model)
    {
        await _commands.SendAsync(
            model.Select(x => new MoveIssueToTomorrow
            {
                EditorId = UserId,
                IssueId = x.Id,
                MovedAt = ApplicationTime.UtcNow
            }).ToList()
        );

        return Accepted();
    }

    [HttpPut]
    [Route("today")]
    public async Task<ActionResult> MoveIssueToToday(List<MoveIssueToListModel> model)
    {
        await _commands.SendAsync(
            model.Select(x => new MoveIssueToToday
            {
                EditorId = UserId,
                IssueId = x.Id,
                MovedAt = ApplicationTime.UtcNow
            }).ToList()
        );

        return Accepted();
    }

    [HttpPut]
    [Route("later")]
    public async Task<ActionResult> MoveIssueToLater(List<MoveIssueToListModel> model)
    {
        // The later list maps to MoveIssueToAnytime, which takes MarkedAt instead of MovedAt.
        await _commands.SendAsync(
            model.Select(x => new MoveIssueToAnytime()
            {
                EditorId = UserId,
                IssueId = x.Id,
                MarkedAt = ApplicationTime.UtcNow
            }).ToList()
        );
        return Accepted();
    }

    [HttpPut]
    [Route("lists/{listName}/issuesOrder")]
    public async Task SetIssueListName(string listName, IssuesOrdersModel model)
    {
        // The list name is passed as given, without the my-issues mapping used by GetList.
        await _commands.SendAsync(new SetIssuesOrder
        {
            UserId = UserId,
            ListName = listName,
            IssuesSortOrders = model.IssuesSortOrders
        });
    }
}
