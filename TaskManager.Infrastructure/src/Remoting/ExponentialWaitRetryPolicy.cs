/*
 * SignalR reconnect policy that waits longer after each failed attempt, up to a given maximum.
 */
using System;
using Microsoft.AspNetCore.SignalR.Client;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Remoting
{
    public class ExponentialWaitRetryPolicy : IRetryPolicy
    {
        private static readonly TimeSpan DefaultDelay = TimeSpan.FromSeconds(10);

        private readonly TimeSpan _maxDelay;

        public ExponentialWaitRetryPolicy(TimeSpan maxDelay) => _maxDelay = maxDelay;

        /// <summary>
        /// Never returns null, so SignalR never stops reconnecting.
        /// </summary>
        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            try
            {
                // PreviousRetryCount starts at 0, so the first retry asks for attempt 1.
                return ExponentialBackoff.Calculate(retryContext.PreviousRetryCount + 1, _maxDelay);
            }
            catch
            {
                // Any failure in the backoff calculation falls back to a fixed ten-second wait.
                return DefaultDelay;
            }
        }
    }
}
