/*
 * Exposes HTTP endpoints under an issue's cycle route that set, remove or complete the issue's
 * recurrence. Each action turns the route's issue id and the caller's UserId into one command and
 * awaits its dispatch through IDispatchCommand, returning no body of its own.
 */
using System.Threading.Tasks;
using TaskManager.Application.Issues;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using CycleType = TaskManager.Application.Issues.CycleType;

namespace TaskManager.Client.Api.Issues;

[Route("issues/{issueId}/cycle")]
public class IssueCycleController : UserSpecificController
{
    private readonly IDispatchCommand _commands;
    private readonly IGenerateCycleId _cycleIds;

    public IssueCycleController(IDispatchCommand commands, IGenerateCycleId cycleIds) : base()
    {
        _commands = commands;
        _cycleIds = cycleIds;
    }

    [HttpPut]
    public async Task Edit(Id<Issue> issueId, CycleSettingsModel model)
    {
        // Every edit takes a new id from IGenerateCycleId instead of one from the request, and the
        // edition time comes from ApplicationTime.UtcNow on the server, not from the client.
        await _commands.SendAsync(new EditIssueCycle
        {
            Cycle = new CycleSettings
            {
                CycleId = _cycleIds.GenerateNext(),
                DayOfMonth = model.DayOfMonth,
                CycleType = Map(model.CycleType),
                DaysOfWeek = model.DaysOfWeek,
                FirstDayOfMonth = model.FirstDayOfMonth,
                LastDayOfMonth = model.LastDayOfMonth,
                MonthOfYear = model.MonthOfYear,
                Interval = model.Interval,
                DueDateShift = model.DueDateShift,
                DueDateInAMonth = model.DueDateInAMonth
            },
            IssueId = issueId,
            EditorId = UserId,
            EditionDate = ApplicationTime.UtcNow
        });
    }

    [HttpDelete]
    public async Task Delete(Id<Issue> issueId)
    {
        // Unlike Edit, removal and completion carry no timestamp, only the issue and the editor.
        await _commands.SendAsync(new RemoveIssueCycle
        {
            IssueId = issueId,
            EditorId = UserId
        });
    }

    [HttpPut("completion")]
    public async Task CompleteCycle(Id<Issue> issueId)
    {
        await _commands.SendAsync(new CompleteIssueCycle
        {
            IssueId = issueId,
            EditorId = UserId
        });
    }

    private CycleType Map(Models.CycleType cycleType)
    {
        // The cast converts by underlying numeric value, not by name, so the API model enum and
        // the application CycleType must keep the same number for each member; a number with no
        // matching member passes through as an unnamed value.
        return (CycleType) cycleType;
    }
}
