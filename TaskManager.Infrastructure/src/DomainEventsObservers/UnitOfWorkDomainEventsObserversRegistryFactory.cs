/*
 * Builds a domain-events observers registry for one unit of work by opening a tagged child Autofac
 * scope from the root scope and resolving a registry chain inside it. The default chain wraps the
 * scope's static DomainEventsObserversRegistry in a
 * MaterializedViewEventsObserversUnitOfWorkRegistry. The returned wrapper forwards Apply, Revert
 * and AcceptChanges to that chain. On Dispose it disposes the chain and then the scope, so the
 * caller owns the scope through the registry. Subclasses can add scope registrations by overriding
 * ConfigureUnitOfWorkScope or can pass their own chain.
 */
using Autofac;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public abstract class UnitOfWorkDomainEventsObserversRegistryFactory
{
    private readonly ILifetimeScope _rootScope;

    public UnitOfWorkDomainEventsObserversRegistryFactory(ILifetimeScope rootScope)
    {
        _rootScope = rootScope;
    }
    
    public virtual IDomainEventsObserversRegistry Create()
    {
        return Create(ResolveRegistriesChain, ConfigureUnitOfWorkScope);
    }

    protected IDomainEventsObserversRegistry Create(
        Func<ILifetimeScope, IDomainEventsObserversRegistry> resolveRegistriesChain)
    {
        return Create(resolveRegistriesChain, ConfigureUnitOfWorkScope);
    }

    protected IDomainEventsObserversRegistry Create(
        Func<ILifetimeScope, IDomainEventsObserversRegistry> resolveRegistriesChain,
        Action<ContainerBuilder>? scopeConfigurator)
    {
        // A null configurator falls back to ConfigureUnitOfWorkScope, which does nothing unless
        // overridden.
        var scope = _rootScope.BeginLifetimeScope("ping:domain-events-uow", scopeConfigurator ?? ConfigureUnitOfWorkScope);
        return new ScopedDomainEventsObserversRegistry(scope, resolveRegistriesChain);
    }

    protected virtual void ConfigureUnitOfWorkScope(ContainerBuilder obj)
    {
        // to be overwritten by concrete unit of works domain events observer registry factories
    }
    
    private IDomainEventsObserversRegistry ResolveRegistriesChain(ILifetimeScope scope)
    {
        var staticRegistry = scope.Resolve<DomainEventsObserversRegistry>();
        // TypedParameter.From on the interface type hands the static registry to a constructor
        // parameter of that interface type; without the cast, Autofac would match it by the
        // concrete class.
        return scope.Resolve<MaterializedViewEventsObserversUnitOfWorkRegistry>(
            TypedParameter.From((IDomainEventsObserversRegistry)staticRegistry));
    }


    private class ScopedDomainEventsObserversRegistry : IDomainEventsObserversRegistry
    {
        private readonly ILifetimeScope _scope;
        private readonly IDomainEventsObserversRegistry _innerRegistry;

        public ScopedDomainEventsObserversRegistry(
            ILifetimeScope scope,
            Func<ILifetimeScope, IDomainEventsObserversRegistry> resolveRegistriesChain)
        {
            _scope = scope;
            _innerRegistry = resolveRegistriesChain(scope);
        }

        public void Dispose()
        {
            // The inner registry was resolved from this scope, so it is disposed before the scope
            // that owns its components.
            _innerRegistry.Dispose();
            _scope.Dispose();
        }

        public void Apply(IEnumerable<EventSourcing.IEvent> domainEvents, EventOrigin origin)
        {
            _innerRegistry.Apply(domainEvents, origin);
        }

        public void Revert(IEnumerable<EventSourcing.IEvent> domainEvents)
        {
            _innerRegistry.Revert(domainEvents);
        }

        public void AcceptChanges(IStateChangeDescriptor changeDescriptor)
        {
            _innerRegistry.AcceptChanges(changeDescriptor);
        }
    }
}
