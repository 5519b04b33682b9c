using System;

namespace TaskManager.Infrastructure.Statistics;

public interface IConfigureRemoteStatistics
{
    Uri BaseAddress { get; }
}
