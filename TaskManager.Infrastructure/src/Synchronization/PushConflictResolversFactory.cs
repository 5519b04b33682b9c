/*
 * Hands out push-conflict resolvers by resolving them from the injected Autofac scope. Each call
 * therefore gets an instance with the lifetime that RevertConflictingChanges or
 * DisableSynchronization has in that scope's registrations.
 */
using Autofac;
using TaskManager.Infrastructure.Synchronization.ConflictsResolution;

namespace TaskManager.Infrastructure.Synchronization {
    public class PushConflictResolversFactory : ICreatePushConflictResolver {
        private readonly ILifetimeScope _scope;

        public PushConflictResolversFactory(ILifetimeScope scope) {
            _scope = scope;
        }

        public IResolvePushConflict CreateRevertConflictingChangesResolver() =>
            _scope.Resolve<RevertConflictingChanges>();
        
        public IResolvePushConflict CreateDisableSynchronizationResolver() =>
            _scope.Resolve<DisableSynchronization>();
    }
}
