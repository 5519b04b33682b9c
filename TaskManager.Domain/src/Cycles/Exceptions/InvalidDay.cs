/*
 * Domain assertion error whose upper bound comes from the caller; MonthlyCycle passes 28.
 */
using System;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Cycles.Exceptions;

public class InvalidDay : Exception, IDomainAssertionException
{
    public InvalidDay(int maxValue) : base($"Month value must be between 1 and {maxValue}") {}
}
