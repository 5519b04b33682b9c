/*
 * Reports a SQL job outcome by job name, with the success or failure time and the elapsed
 * duration.
 */
using System;

namespace TaskManager.Infrastructure.SqlJobs
{
    public interface INotifyAfterJobExecution
    {
        void NotifySuccess(string jobName, DateTime dateSucceeded, TimeSpan elapsed);

        void NotifyFailed(string jobName, DateTime dateFailed, TimeSpan elapsed);
    }
}
