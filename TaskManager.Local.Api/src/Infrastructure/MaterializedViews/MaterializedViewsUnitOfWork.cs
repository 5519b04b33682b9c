/*
 * Saves the materialized views database context and records what changed in it under a
 * caller-supplied correlation token. SaveChanges first asks the detector to scan the context, then
 * reads the tracked changes grouped by view type. It passes those changes, the context and the
 * token to StateChangesLog, and saves only after that, so anything the log adds to the context is
 * stored by the same save. A concurrency conflict is logged with its affected entries and then
 * rethrown unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using TaskManager.Infrastructure.Synchronization.StateChanges;
using TaskManager.Infrastructure.Views;
using TaskManager.Local.Api.Infrastructure.DataAccess;

namespace TaskManager.Local.Api.Infrastructure.MaterializedViews
{
    class MaterializedViewsUnitOfWork : IMaterializedViewsUnitOfWork
    {
        private readonly MaterializedViewsContext _context;
        private readonly ITrackMaterializedViewChanges _materializedViewChangesTracker;
        private readonly IDetectMaterializedViewsChanges _materializedViewChangesDetector;
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        public MaterializedViewsUnitOfWork(MaterializedViewsContext context,
            ITrackMaterializedViewChanges materializedViewChangesTracker,
            IDetectMaterializedViewsChanges materializedViewChangesDetector,
            ILoggerFactory loggerFactory
            )
        {
            _context = context;
            _materializedViewChangesTracker = materializedViewChangesTracker;
            _materializedViewChangesDetector = materializedViewChangesDetector;
            _logger = loggerFactory.CreateLogger("MaterializedViews.Persistence.UnitOfWork");
        }
        

        public void SaveChanges(MaterializedViewsChangeDescriptor changeDescriptor)
        {
            try
            {
                _materializedViewChangesDetector.DetectChanges(_context);
                var changes = _materializedViewChangesTracker.GetChangesByViewType();
                StateChangesLog.PopulateViewChanges(changeDescriptor.CorrelationToken, _context, changes);

                _context.Save();
            }
            catch (DbUpdateConcurrencyException exception)
            {
                var entriesDescription = string.Join(Environment.NewLine, exception.Entries.Select(x => x.ToString()));
                _logger.LogDebug(
                    $"Concurrency exception occurred while saving changes to the database. {Environment.NewLine} Entries: {Environment.NewLine} {entriesDescription}");
                // Rethrowing with throw; keeps the original stack trace, so callers still see the
                // concurrency failure after it is logged; nothing here retries.
                throw;
            }
        }
    }
}
