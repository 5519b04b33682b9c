/*
 * A delay that never expires, since IsOutdated returns false for every time.
 */
using System;

namespace TaskManager.Domain;

public class InfiniteDelay : Delay
{
    public override string DelayType => "Infinite";

    public override bool IsOutdated(DateTime compareTo) =>
        false;
}
