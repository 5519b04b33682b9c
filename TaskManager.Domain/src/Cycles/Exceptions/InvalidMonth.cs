/*
 * Domain assertion error for a month value outside 1 to 12.
 */
using System;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Cycles.Exceptions;

public class InvalidMonth : Exception, IDomainAssertionException
{
    public InvalidMonth() : base("Month value must be between 1 and 12") {}
}
