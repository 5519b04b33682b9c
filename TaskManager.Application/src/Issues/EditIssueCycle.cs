/*
 * Defines the EditIssueCycle command together with its validator and handler, which set a
 * recurrence cycle on an issue. The validator lets only the issue's requester set a cycle, and it
 * rejects weekly cycles that have several weekdays and an interval above 1. The handler turns the
 * edit time into the user's local time and builds a daily, weekly, monthly or yearly cycle from
 * the settings. It saves the cycle and sets it on the issue, then moves the issue to its next
 * lifecycle stage and updates issue lists. The issue is saved and its project data synchronized
 * even when no cycle is supplied.
 */
using System;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueSummaries;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

/// <summary>
/// A null EditionDate means the user's current local time; a null Cycle means no cycle is built,
/// though the issue is still saved and synchronized.
/// </summary>
public class EditIssueCycle : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public CycleSettings Cycle { get; set; }
    public DateTime? EditionDate { get; set; }
}

public class EditIssueCycleValidator : IValidateCommand<EditIssueCycle>
{
    private readonly IIssuesRepository _issuesRepository;

    public EditIssueCycleValidator(IIssuesRepository issuesRepository)
    {
        _issuesRepository = issuesRepository;
    }

    public void Validate(EditIssueCycle command)
    {
        Issue issue = _issuesRepository.GetById(command.IssueId);
        // The editor is compared with the requester, not the assignee.
        if (command.EditorId != issue.RequesterId)
        {
            throw new Domain.Issues.Exceptions.OnlyCreatorCanSetCycle("Can't set cycle for assigned issue");
        }

        // Example: a weekly cycle on Monday and Wednesday with interval 2 is rejected, while the
        // same days with interval 1, or one weekday with interval 2, pass.
        if (command.Cycle != null && command.Cycle.CycleType == CycleType.Week &&
            command.Cycle.DaysOfWeek.Count > 1 && command.Cycle.Interval > 1)
        {
            throw new Domain.Issues.Exceptions.InvalidWeeklyCycle(
                "Multiple weekdays not allowed when interval is greater than 1");
        }
    }
}

public class EditIssueCycleHandler : IHandleCommand<EditIssueCycle>
{
    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IGenerateCycleId _cycleIdGenerator;
    private readonly ICyclesRepository _cycles;
    private readonly IMoveIssueToNextLifecycleStageService _moveIssueToNextLifecyclesStageService;
    private readonly IHandleUserLocalTime _userTimeService;
    private readonly IUserRolesRepository _userRoles;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;
    private readonly IssueListsAssignationService _issueListsAssignationService;

    public EditIssueCycleHandler(IIssuesRepository issues, ICollaboratorsRepository collaborators,
        IGenerateCycleId cycleIdGenerator, ICyclesRepository cycles,
        IMoveIssueToNextLifecycleStageService moveIssueToNextLifecyclesStageService,
        IHandleUserLocalTime userTimeService, IUserRolesRepository userRoles,
        ISynchronizeProjectIssueData projectIssueDataService,
        IssueListsAssignationService issueListsAssignationService)
    {
        _issues = issues;
        _collaborators = collaborators;
        _cycleIdGenerator = cycleIdGenerator;
        _cycles = cycles;
        _moveIssueToNextLifecyclesStageService = moveIssueToNextLifecyclesStageService;
        _userTimeService = userTimeService;
        _userRoles = userRoles;
        _projectIssueDataService = projectIssueDataService;
        _issueListsAssignationService = issueListsAssignationService;
    }

    public void Handle(EditIssueCycle command)
    {
        Issue issue = _issues.GetById(command.IssueId);

        Collaborator editor = _collaborators.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, "editor");
        ICanManageIssueCycle issueCycleManager = _userRoles.GetIssueCycleManager(command.EditorId, command.IssueId);

        // A supplied edit date is converted to the user's local time; without one, the user's
        // current local time is used.
        DateTime editionDateTime = command.EditionDate.HasValue
            ? _userTimeService.AdjustToLocalTime(command.EditionDate.Value)
            : _userTimeService.LocalNow;
        // The kind is reset to Unspecified so the value carries no UTC or Local tag, since it
        // already holds the user's local wall-clock time.
        editionDateTime = DateTime.SpecifyKind(editionDateTime, DateTimeKind.Unspecified);
        if (command.Cycle != null)
        {
            // The cycle id comes from the command or is generated. An existing cycle with that id
            // makes the command fail before anything is built.
            Id<Cycle> cycleId = command.Cycle.CycleId ?? _cycleIdGenerator.GenerateNext();
            Cycle cycle = _cycles.GetById(cycleId);
            if (cycle != null)
            {
                throw new InvalidOperation($"Cycle (Id={cycleId} already exists");
            }


            // Day, Week and Month are matched explicitly; any other cycle type is built as a
            // yearly cycle.
            if (command.Cycle.CycleType == CycleType.Day)
            {
                cycle = new DailyCycle(new DailyCycleParameters()
                {
                    Id = cycleId,
                    Owner = editor,
                    Issue = issue,
                    CreationTime = editionDateTime,
                    Interval = command.Cycle.Interval,
                    DueDateShift = command.Cycle.DueDateShift
                });
            }
            else if (command.Cycle.CycleType == CycleType.Week)
            {
                cycle = new WeeklyCycle(new WeeklyCycleParameters()
                {
                    Id = cycleId,
                    Owner = editor,
                    Issue = issue,
                    CreationTime = editionDateTime,
                    Interval = command.Cycle.Interval,
                    DueDateShift = command.Cycle.DueDateShift,
                    DaysOfWeek = command.Cycle.DaysOfWeek
                });
            }
            else if (command.Cycle.CycleType == CycleType.Month)
            {
                // FirstDayOfMonth gives 1 and LastDayOfMonth gives -1. Otherwise DayOfMonth is
                // used, or 0 when it is absent. If both flags are set, FirstDayOfMonth wins.
                int dayOfMonth = 0;
                if (command.Cycle.FirstDayOfMonth == true)
                {
                    dayOfMonth = 1;
                }
                else if (command.Cycle.LastDayOfMonth == true)
                {
                    dayOfMonth = -1;
                }
                else
                {
                    dayOfMonth = command.Cycle.DayOfMonth.GetValueOrDefault();
                }

                // DueDateInAMonth set to true turns the shift into -1; otherwise DueDateShift
                // passes through and may be null.
                int? dueDateShift = command.Cycle.DueDateInAMonth == true ? -1 : command.Cycle.DueDateShift;
                cycle = new MonthlyCycle(new MonthlyCycleParameters()
                {
                    Id = cycleId,
                    Owner = editor,
                    Issue = issue,
                    CreationTime = editionDateTime,
                    Interval = command.Cycle.Interval,
                    DueDateShift = dueDateShift,
                    DayOfMonth = dayOfMonth
                });
            }
            else
            {
                int? dueDateShift = command.Cycle.DueDateInAMonth == true ? -1 : command.Cycle.DueDateShift;
                cycle = new YearlyCycle(new YearlyCycleParameters()
                {
                    Id = cycleId,
                    Owner = editor,
                    Issue = issue,
                    CreationTime = editionDateTime,
                    Interval = command.Cycle.Interval,
                    DueDateShift = dueDateShift,
                    Month = command.Cycle.MonthOfYear!.Value,
                    DayOfMonth = command.Cycle.DayOfMonth!.Value
                });
            }

            // The cycle is saved before it is set on the issue.
            _cycles.Save(cycle, command);
            issue.SetCycle(issueCycleManager, cycle, editionDateTime);

            // The stage move and the list update use the current UTC time, not the local edit time
            // given to the cycle.
            IMoveToNextStageResult moveResult = _moveIssueToNextLifecyclesStageService.MoveToNextStage(command,
                command.EditorId, issue,
                ApplicationTime.UtcNow);

            _issueListsAssignationService.CycleChanged(command.EditorId, issue, moveResult.CurrentStage,
                ApplicationTime.UtcNow, command);
        }

        // This runs whether or not a cycle was supplied.
        _issues.Save(issue, command);
        _projectIssueDataService.Synchronize(issue, command);
    }
}
