/*
 * Declares a disposable listener with explicit start and stop calls marking the listening period.
 */
using System;

namespace TaskManager.Infrastructure.Performance.Listeners;

public interface IPingMetricsEventListener : IDisposable
{
    void StartListening();

    void StopListening();
}
