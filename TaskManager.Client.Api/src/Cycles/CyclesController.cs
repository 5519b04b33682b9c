/*
 * Computes the next date a recurring cycle would fire, and its due date, from cycle settings given
 * in the query string, without changing any state. The user's local "today" comes from the user
 * time service. A single day-of-month value is derived from the model's day and its first-day and
 * last-day flags. The cycle type then picks which cycle class does the calculation, and settings
 * that do not fit the selected type fall through to 400.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common.Date;
using TaskManager.Domain.Cycles;
using TaskManager.Extensions;

namespace TaskManager.Client.Api.Cycles;

[Route("cycles")]
public class CyclesController : UserSpecificController
{
    private readonly IHandleUserLocalTime _userTimeService;

    public CyclesController(IHandleUserLocalTime userTimeService)
    {
        _userTimeService = userTimeService;
    }

    [HttpGet("occurrences/next")]
    public ActionResult CalculateNextOccurrenceDate([FromQuery] CycleSettingsModel model)
    {
        // A missing model or failed data-annotation validation returns 400 before any date work.
        if (model == null || !ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // передача локального времени (с Unspecified) 
        // для вычисления даты по циклу, в котром не учитывается время на стороне пользователя
        var currentDate = _userTimeService
            .LocalNow
            .Date
            .SpecifyUnspecified();

        CycleOccurrenceDateWithDueDate nextOccurrenceDate;

        // Derives one day-of-month value. FirstDayOfMonth wins over LastDayOfMonth, and both win
        // over DayOfMonth: first day maps to 1 and last day to -1. For example, DayOfMonth 15 with
        // LastDayOfMonth true gives -1, and a missing DayOfMonth with no flags gives 0.
        var cycleDayOfMonth = model.DayOfMonth ?? 0;

        if (model.FirstDayOfMonth == true)
        {
            cycleDayOfMonth = 1;
        }
        else if (model.LastDayOfMonth == true)
        {
            cycleDayOfMonth = -1;
        }

        switch (model.CycleType)
        {
            case CycleType.Day:
                nextOccurrenceDate = DailyCycle.GetFirstOccurrenceDateWithDueDate(currentDate, model.DueDateShift);
                break;

            // Weekly settings are accepted only with a non-null list holding exactly one day, or
            // several days with Interval 1. Two days with Interval 2 fall to the default 400, and
            // Interval itself is not passed on.
            case CycleType.Week when model.DaysOfWeek != null && (model.DaysOfWeek.Count == 1 || (model.DaysOfWeek.Count > 1 && model.Interval == 1)):
                var preferredDueDate = model.DueDateInAMonth == true ? -1 : model.DueDateShift; // -1 means we want dates of next month

                nextOccurrenceDate = WeeklyCycle.GetFirstOccurrenceDateWithDueDate(currentDate, model.DaysOfWeek, preferredDueDate);
                break;

            // DayOfMonth must be present even when a first-day or last-day flag overrides it,
            // because the derived cycleDayOfMonth, not DayOfMonth, is what gets passed on.
            case CycleType.Month when model.DayOfMonth.HasValue:
                preferredDueDate = model.DueDateInAMonth == true ? -1 : model.DueDateShift; // -1 means we want dates of next month

                nextOccurrenceDate = MonthlyCycle.GetFirstOccurrenceDateWithDueDate(currentDate, cycleDayOfMonth, preferredDueDate);
                break;

            // Yearly cycles need both a day and a month, and this is the only branch that passes
            // Interval to the calculation.
            case CycleType.Year when model.DayOfMonth.HasValue && model.MonthOfYear.HasValue:
                preferredDueDate = model.DueDateInAMonth == true ? -1 : model.DueDateShift; // -1 means we want dates of next month

                nextOccurrenceDate = YearlyCycle.GetFirstOccurrenceDateWithDueDate(
                    currentDate,
                    model.MonthOfYear.Value,
                    cycleDayOfMonth,
                    model.Interval,
                    preferredDueDate);
                break;

            default:
                // Reached for a cycle type with no case, and for any case whose guard failed.
                return BadRequest();
        }

        return Ok(new NextCycleOccurrenceModel
        {
            Date = nextOccurrenceDate.Date,
            DueDate = nextOccurrenceDate.DueDate
        });
    }
}
