/*
 * Base Uri for the disabled-synchronization remote reporter.
 */
using System;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications;

public interface IConfigureDisabledSynchronizationRemoteReporter
{
    Uri BaseAddress { get; }
}
