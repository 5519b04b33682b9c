/*
 * Supplies two SQL cleanup jobs, together with the hosted service and message-queue notifier
 * registered alongside them. Each job pairs a name with a DELETE statement, and the job list is
 * built once, statically, and handed out as IEnumerable<ISqlJob>.
 */
using Autofac;
using TaskManager.Infrastructure.SqlJobs;
using TaskManager.Infrastructure.SqlJobs.Messaging;
using TaskManager.Local.Api.Infrastructure.SqlJobs;
using SqlJobsHostedService = TaskManager.Local.Api.Infrastructure.SqlJobs.SqlJobsHostedService;

namespace TaskManager.Local.Api.Infrastructure.DI {

    public class SqlJobsModule : Module {
        private const string RemoveProcessedCommandsJobName = "RemoveProcessedCommands";

        /// <summary>
        /// Deletes commands_queue rows committed or removed more than 90 days before the current
        /// UTC date, taking the lowest Ids first and at most 1000 rows per execution. With 2500
        /// such rows, three executions clear them: 1000, 1000, then 500.
        /// </summary>
        private const string
            RemoveProcessedCommandsJobQuery = "\nDELETE FROM commands_queue\nWHERE RowId IN (\nSELECT RowId FROM commands_queue\nWHERE (CommittedAt IS NOT NULL AND CommittedAt < DATE('NOW', 'UTC', '-90 DAY')) OR\n      (RemovedAt IS NOT NULL AND RemovedAt < DATE('NOW', 'UTC', '-90 DAY'))\nORDER BY Id\nLIMIT 1000\n);";

        private const string RemoveProcessedEventsJobName = "RemoveProcessedEvents";

        /// <summary>
        /// Same pattern for events_queue with a 7-day window on ProcessedAt. Rows whose ProcessedAt
        /// is NULL never match, so they are never deleted.
        /// </summary>
        private const string
            RemoveProcessedEventsJobQuery = "\nDELETE FROM events_queue\nWHERE Id IN (\nSELECT Id FROM events_queue\nWHERE ProcessedAt IS NOT NULL AND ProcessedAt < DATE('NOW', 'UTC', '-7 DAY')\nORDER BY Id\nLIMIT 1000\n);";

        private static readonly IEnumerable<ISqlJob> Jobs = new List<SqlJob> {
            new(
                RemoveProcessedCommandsJobName,
                RemoveProcessedCommandsJobQuery),
            new(
                RemoveProcessedEventsJobName,
                RemoveProcessedEventsJobQuery)
        };

        protected override void Load(ContainerBuilder builder) {
            // The lambda returns the same static list on every resolution, so all consumers share
            // one job list.
            builder.Register(c => Jobs)
                .As<IEnumerable<ISqlJob>>();

            builder.RegisterType<SqlJobsHostedService>()
                .AsImplementedInterfaces();

            builder.RegisterType<MessageQueueBasedNotifier>()
                .AsImplementedInterfaces()
                .InstancePerDependency();
        }

    }

}
