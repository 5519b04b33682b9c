/*
 * Creates commands contexts on demand by resolving ICommandsContext from the Autofac lifetime
 * scope passed in at construction.
 */
using Autofac;

namespace TaskManager.Infrastructure.Commands
{
    public class AutofacCommandsContextFactory : ICreateCommandsContext
    {
        private readonly ILifetimeScope _parentScope;

        public AutofacCommandsContextFactory(ILifetimeScope parentScope)
        {
            _parentScope = parentScope;
        }

        public ICommandsContext Create()
        {
            // Each call resolves again from the same parent scope, so whether callers get a new or
            // shared context depends on how ICommandsContext is registered.
            return _parentScope.Resolve<ICommandsContext>();
        }
    }
}
