/*
 * Domain assertion error with a fixed message for a cycle missing its owner.
 */
using System;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Cycles.Exceptions;

public class CycleOwnerRequired : Exception, IDomainAssertionException
{
    public CycleOwnerRequired() : base("Cycle owner required") {}
}
