/*
 * Registers avatar upload, caching, proxy and cropping services, plus a factory that builds a
 * per-user scope for processing the avatar upload queue. The factory opens a user lifetime scope
 * for the given profile and nests a background-service scope inside it. It hands the outer scope
 * to the inner one for disposal, so disposing the returned wrapper releases both. The wrapper
 * resolves the queue processor from that inner scope.
 */
using Autofac;
using TaskManager.Application;
using TaskManager.Infrastructure.Avatars;
using TaskManager.Infrastructure.DI;
using TaskManager.Local.Api.Infrastructure.Users;

namespace TaskManager.Local.Api.Infrastructure.DI
{
    public class AvatarsModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<UploadAvatarsQueue>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<AvatarsUploadStore>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<AvatarsLocalCacheStore>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<AvatarsProxy>().AsImplementedInterfaces().InstancePerLifetimeScope();
            builder.RegisterType<AvatarUploadQueueProcessorScope>().AsImplementedInterfaces().InstancePerDependency();
            
            builder.RegisterType<AvatarsUploadQueueProcessorService>()
                .WithBackgroundWorkerServices()
                .AsImplementedInterfaces()
                .InstancePerDependency();
            builder.RegisterType<AvatarUploadService>().AsImplementedInterfaces().InstancePerDependency();
            builder.RegisterType<CropAvatarImageService>().AsImplementedInterfaces().InstancePerDependency();
            builder.RegisterType<AvatarUploadQueueProcessorScopeFactory>().AsImplementedInterfaces().InstancePerLifetimeScope();
        }

        private class AvatarUploadQueueProcessorScope : IAvatarUploadQueueProcessorScope
        {
            private readonly ILifetimeScope _scope;

            /// <summary>
            /// The wrapper owns the scope it is given, and Dispose on the wrapper disposes it.
            /// </summary>
            public AvatarUploadQueueProcessorScope(ILifetimeScope parentScope)
            {
                _scope = parentScope;
            }
            public void Dispose()
            {
                _scope.Dispose();
            }

            public IProcessAvatarsUploadQueue GetUploadQueueProcessor()
            {
                // Resolved inside the wrapped scope, so the processor and its scoped dependencies
                // belong to that user's background scope and are released with it.
                return _scope.Resolve<IProcessAvatarsUploadQueue>();
            }
        }

        private class AvatarUploadQueueProcessorScopeFactory : ICreateAvatarUploadQueueProcessorScope
        {
            private readonly ILifetimeScope _parentScope;

            public AvatarUploadQueueProcessorScopeFactory(ILifetimeScope parentScope)
            {
                _parentScope = parentScope;
            }

            public IAvatarUploadQueueProcessorScope Create(UserProfile userProfile)
            {
                var userScope = _parentScope.BeginUserLifetimeScope("ping:avatars:upload:user-profile", userProfile);
                var scope = userScope.BeginBackgroundServiceScope();
                // The inner scope's disposer now holds the outer user scope, so disposing the
                // inner scope also disposes the user scope. Without this line the user scope would
                // stay alive after the wrapper is disposed.
                scope.Disposer.AddInstanceForDisposal(userScope);
                return new AvatarUploadQueueProcessorScope(scope);
            }
        }
    }
}
