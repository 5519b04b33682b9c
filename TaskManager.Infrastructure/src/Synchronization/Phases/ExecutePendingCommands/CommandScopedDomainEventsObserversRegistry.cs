/*
 * Decorates another observers registry for one command: Apply and Revert pass straight through,
 * and AcceptChanges also asks the changes logger to record materialized view changes for that
 * command. Disposal cascades to the inner registry once.
 */
using System;
using System.Collections.Generic;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Synchronization.Views.Changelog;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands
{
    public class CommandScopedDomainEventsObserversRegistry : IDomainEventsObserversRegistry, IDisposable
    {
        private readonly ICommand _command;
        /// <summary>
        /// Must also implement IDisposable, since Dispose casts to it and the cast throws
        /// otherwise.
        /// </summary>
        private readonly IDomainEventsObserversRegistry _innerRegistry;
        private readonly ILogCommandMaterializedViewsChanges _commandMaterializedViewsChangesLogger;
        private bool _disposed;

        public CommandScopedDomainEventsObserversRegistry(
            ICommand command,
            IDomainEventsObserversRegistry innerRegistry,
            ILogCommandMaterializedViewsChanges commandMaterializedViewsChangesLogger)
        {
            _command = command;
            _innerRegistry = innerRegistry;
            _commandMaterializedViewsChangesLogger = commandMaterializedViewsChangesLogger;
        }

        public void Apply(IEnumerable<IEvent> domainEvents, EventOrigin origin)
        {
            _innerRegistry.Apply(domainEvents, origin);
        }

        public void Revert(IEnumerable<IEvent> domainEvents)
        {
            _innerRegistry.Revert(domainEvents);
        }

        /// <summary>
        /// The inner registry accepts first, so if it throws, no changes are logged for the
        /// command.
        /// </summary>
        public void AcceptChanges(IStateChangeDescriptor changeDescriptor)
        {
            _innerRegistry.AcceptChanges(changeDescriptor);
            _commandMaterializedViewsChangesLogger.LogChanges(_command);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// _disposed makes repeated calls no-ops; with disposing false the inner registry is left
        /// alone, and no finalizer here ever passes false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
                ((IDisposable)_innerRegistry).Dispose();

            _disposed = true;
        }
    }

}
