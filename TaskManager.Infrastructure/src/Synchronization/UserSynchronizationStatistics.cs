/*
 * Holds the last merge date, which stays null until a value is set.
 */
using System;

namespace TaskManager.Infrastructure.Synchronization
{
    public class UserSynchronizationStatistics
    {
        public DateTime? LastMergeDate { get; protected set; }
    }
}
