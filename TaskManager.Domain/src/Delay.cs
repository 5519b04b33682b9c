/*
 * Base for delays: a type label plus an expiry check against a given time.
 */
using System;

namespace TaskManager.Domain;

public abstract class Delay
{
    public abstract string DelayType { get; } 
    public abstract bool IsOutdated(DateTime compareTo);
}
