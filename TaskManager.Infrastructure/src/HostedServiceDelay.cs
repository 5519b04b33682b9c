/*
 * Supplies a shared default wait time and a delay strategy that blocks a hosted service by passing
 * the timeout and cancellation token straight to a synchronization guard's WaitUntilResumed call.
 */
using System;
using System.Threading;

using Microsoft.Extensions.Hosting;

namespace TaskManager.Infrastructure
{
    public static class HostedServiceDelay
    {
        /// <summary>
        /// This field is not readonly, so an assignment anywhere changes the value that every later
        /// reader sees.
        /// </summary>
        public static TimeSpan Timeout = TimeSpan.FromSeconds(30);
    }

    public class PausedSynchronizationHostedServiceDelayStrategy : IDelayHostedService
    {
        private readonly Synchronization.IEnsureResumedSynchronizationProcess _synchronizationProcessGuard;

        public PausedSynchronizationHostedServiceDelayStrategy(Synchronization.IEnsureResumedSynchronizationProcess synchronizationProcessGuard)
        {
            _synchronizationProcessGuard = synchronizationProcessGuard;
        }

        public void WaitForDelay(TimeSpan timeout, CancellationToken cancellationToken) =>
            _synchronizationProcessGuard.WaitUntilResumed(timeout, cancellationToken);
    }
}
