/*
 * Fans materialized view changes out to observers: the tracker returns the changes grouped by view
 * type, and for each type the observer factory supplies the observers that receive that type's
 * changes. Errors are caught at three levels. A failing observer skips only itself, and a failure
 * while building or walking a type's observers skips only that type. A failure in fetching or
 * enumerating the grouped changes ends the whole broadcast. Nothing is rethrown; failures are
 * written to the log through the nested Log helper, which wraps predefined LoggerMessage
 * delegates.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.MaterializedViews
{
    public class MaterializedViewsEffectsBroadcaster: IBroadcastSynchronizationEffects
    {
        private readonly ITrackMaterializedViewChanges _materializedViewChangesTracker;
        private readonly ICreateMaterializedViewsChangesObserver _viewChangesObserversFactory;
        private readonly ILogger _logger;

        public MaterializedViewsEffectsBroadcaster(
            ILoggerFactory loggerFactory,
            ITrackMaterializedViewChanges materializedViewChangesTracker,
            ICreateMaterializedViewsChangesObserver viewChangesObserversFactory)
        {
            _logger = loggerFactory.CreateLogger("MaterializedViews.ChangesBroadcaster");
            _materializedViewChangesTracker = materializedViewChangesTracker;
            _viewChangesObserversFactory = viewChangesObserversFactory;
        }

        /// <summary>
        /// Failures are logged, not returned, so the caller cannot tell from this call whether any
        /// observer failed.
        /// </summary>
        public void Broadcast()
        {
            try
            {
                var viewsChangesByType = _materializedViewChangesTracker.GetChangesByViewType();
                foreach (var viewTypeChanges in viewsChangesByType)
                {
                    var viewType = viewTypeChanges.Key;
                    // This inner try keeps one view type's failure, for example the factory
                    // throwing for that type, from stopping the remaining types in the loop.
                    try
                    {
                        BroadcastChangesByType(viewTypeChanges, viewType);
                    }
                    catch (Exception exception)
                    {
                        Log.BroadcastingViewChangesFailed(_logger, exception, viewType);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.BroadcastingFailed(_logger, exception);
            }
        }

        private void BroadcastChangesByType(
            System.Collections.Generic.KeyValuePair<Type, ViewsChanges> viewTypeChanges,
            Type viewType)
        {
            ViewsChanges viewsChanges = viewTypeChanges.Value;
            // The same ViewsChanges object is handed to every observer of this type, in the order
            // the factory returns them.
            var observers = _viewChangesObserversFactory.Create(viewType);

            Log.BroadcastViewChanges(_logger, viewType, observers);
        
            foreach (var observer in observers)
            {
                // Each observer has its own try, so if the second of three observers throws, the
                // third still gets the changes and a warning naming the second one's class is
                // logged.
                try { observer.Apply(viewsChanges); }
                catch (Exception exception)
                {
                    Log.ViewChangesObserverFailed(_logger, exception, observer);
                }
            }
        }

        private static class Log
        {
            public static void BroadcastingFailed(ILogger logger, Exception exception)
            {
                _broadcastingFailedMessage(logger, exception);
            }

            public static void BroadcastViewChanges(
                ILogger logger, Type viewType, System.Collections.Generic.IEnumerable<IObserverMaterializedViewsChanges> observers)
            {
                // The IsEnabled check skips the reflection and string join when debug logging is
                // off; with it on, two observers produce a list such as
                // [IssueFulltextSearchObserver,CollaboratorFulltextSearchObserver].
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    var viewName = viewType.Name;
                    var observersList = observers.Select(x => x.GetType().Name).ToArray();
                    _broadcastViewChangesMessage(logger, viewName, string.Join(",", observersList), null);
                }
            }

            public static void BroadcastingViewChangesFailed(
                ILogger logger, Exception exception, Type viewType)
            {
                if (logger.IsEnabled(LogLevel.Warning))
                {
                    var viewName = viewType.Name;
                    _broadcastViewChangesFailedMessage(logger, viewName, exception);
                }
            }

            public static void ViewChangesObserverFailed(
                ILogger logger, Exception exception, IObserverMaterializedViewsChanges observer)
            {
                if (logger.IsEnabled(LogLevel.Warning))
                {
                    var observerType = observer.GetType().Name;
                    _viewChangesObserverFailedMessage(logger, observerType, exception);
                }
            }

            #region LoggerMessages
            /// <summary>
            /// Every event uses id 0 and is told apart by its event name; the broadcast summary
            /// passes a null exception since nothing failed.
            /// </summary>
            private static readonly Action<ILogger, Exception?> _broadcastingFailedMessage = LoggerMessage.Define(
                LogLevel.Error, new EventId(0, "Broadcasting"),
                "Broadcasting view changes failed");

            private static readonly Action<ILogger, string, string, Exception?> _broadcastViewChangesMessage = LoggerMessage.Define<string, string>(
                LogLevel.Debug, new EventId(0, "BroadcastViewChanges"),
                "Broadcast view {viewType} changes to observers: [{observersList}]");

            private static readonly Action<ILogger, string, Exception?> _broadcastViewChangesFailedMessage = LoggerMessage.Define<string>(
                LogLevel.Warning, new EventId(0, "BroadcastViewChangesFailed"),
                "Broadcast view {viewType} changes failed");

            private static readonly Action<ILogger, string, Exception?> _viewChangesObserverFailedMessage = LoggerMessage.Define<string>(
                LogLevel.Warning, new EventId(0, "ViewChangesObserverFailed"),
                "View changes observer {observerType} failed");
            #endregion
        }
    }
}
