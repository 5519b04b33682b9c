/*
 * Builds an observers registry for one pending command by handing the inherited Create two
 * lambdas: one resolves a three-layer chain from the scope, and the other registers
 * command-specific services on a container builder. In the chain, DomainEventsObserversRegistry is
 * innermost. CommandScopedDomainEventsObserversRegistry, bound to the command, wraps it, and the
 * MaterializedViewEventsObserversUnitOfWorkRegistry over that wrapper is what Create returns.
 */
using System;
using Autofac;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.DomainEventsObservers.Policies;

namespace TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands
{
    public abstract class CommandDomainEventsObserversRegistryFactory : UnitOfWorkDomainEventsObserversRegistryFactory, ICreateCommandDomainEventsObserversRegistry
    {
        /// <summary>
        /// Caller-supplied hook that gets each command's container builder before this class adds
        /// its own registrations.
        /// </summary>
        private readonly Action<ContainerBuilder, ICommand> _configureContainer;

        protected CommandDomainEventsObserversRegistryFactory(ILifetimeScope rootScope, Action<ContainerBuilder, ICommand> configureContainer)
            : base(rootScope)
        {
            _configureContainer = configureContainer;
        }

        /// <summary>
        /// Reports the captured command id as the source command id, so the nullable result is
        /// never null here.
        /// </summary>
        private class ParentCommandIdProvider : IProvideSourceCommandId
        {
            private readonly long _commandId;

            public ParentCommandIdProvider(long commandId)
            {
                _commandId = commandId;
            }

            public long? GetSourceCommandId()
            {
                return _commandId;
            }
        }

        public IDomainEventsObserversRegistry Create(ICommand command)
        {
            return Create(
                scope =>
                {
                    var domainEventsObserversRegistry = scope.Resolve<DomainEventsObserversRegistry>();
                    // TypedParameter replaces the IDomainEventsObserversRegistry dependency, so
                    // each layer wraps the one resolved just before it instead of whatever the
                    // container would supply by default.
                    var commandScopedMaterializedViewsSyncRegistry = scope.Resolve<CommandScopedDomainEventsObserversRegistry>(
                        new TypedParameter(typeof(IDomainEventsObserversRegistry), domainEventsObserversRegistry),
                        new TypedParameter(typeof(ICommand), command));

                    return scope.Resolve<MaterializedViewEventsObserversUnitOfWorkRegistry>(
                        new TypedParameter(typeof(IDomainEventsObserversRegistry), commandScopedMaterializedViewsSyncRegistry));
                },
                containerBuilder =>
                {
                    // Runs before the two registrations below; under Autofac's default, the last
                    // registration of a service wins, so those two override any matching service
                    // the hook registers.
                    _configureContainer(containerBuilder, command);
                    containerBuilder
                        .Register(c => LocalPolicyCommandsDispatcherBuilder.CreateForParentCommand(c.Resolve<ICommandsBus>(), command))
                        .As<IBuildLocalPolicyCommandsDispatcher>();

                    // The lambda captures the command, so each registry built by Create reports
                    // its own command's id through IProvideSourceCommandId.
                    containerBuilder
                        .Register(c => new ParentCommandIdProvider(command.CommandId))
                        .AsImplementedInterfaces();
                });
        }
    }
}
