/*
 * Pairs an occurrence date with its optional due date, as returned by DailyCycle's date helpers.
 */
using System;

namespace TaskManager.Domain.Cycles;

public class CycleOccurrenceDateWithDueDate
{
    public DateTime Date { get; }

    public DateTime? DueDate { get; }

    public CycleOccurrenceDateWithDueDate(DateTime date, DateTime? dueDate)
    {
        Date = date;
        DueDate = dueDate;
    }
}
