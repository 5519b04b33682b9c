/*
 * Exposes an optional due date, in the common DateOnly type, plus an overdue check against a given
 * time.
 */
using System;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueDueDate
{
    DateOnly? DueDate { get; }

    bool IsOverdue(DateTime dateTime);
}
