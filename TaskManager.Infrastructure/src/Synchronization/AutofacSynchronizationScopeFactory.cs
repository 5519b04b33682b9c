/*
 * Creates a separate Autofac child lifetime scope for each user profile's synchronization and
 * returns it wrapped in a disposable handle. Create registers the background-service and
 * user-scope services, and then, for a profile that is not initialized, adds overrides: a direct
 * fetch phase, in-memory-only view options, a fetch-failure handler that ends the fetch with an
 * error, and an offline handler that throws. The handle also opens a logging scope tagged with the
 * user and instance ids. The handle resolves the state synchronizer, status broadcaster and
 * state-changes log from the child scope, so they see that scope's registrations. Disposing the
 * handle closes the logging scope and then ends the child lifetime scope.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.EventSourcing;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Remoting;
using TaskManager.Infrastructure.Synchronization.Phases;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;
using TaskManager.Infrastructure.Synchronization.StateChanges;
using TaskManager.Infrastructure.Synchronization.Views;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Infrastructure.Synchronization {
    public class AutofacSynchronizationScopeFactory : ICreateSynchronizationScope {
        private readonly ILifetimeScope _scope;

        public AutofacSynchronizationScopeFactory(ILifetimeScope scope) {
            _scope = scope;
        }

        /// <summary>
        /// The child scope is tagged "ping:synchronization:user-profile", and its registrations
        /// apply only to components resolved from it. The logger factory is resolved from the
        /// parent scope, because it is only needed to open the logging scope.
        /// </summary>
        public ISynchronizationScope Create(UserProfile profile) => new SynchronizationScope(
                                                                                             _scope.BeginLifetimeScope(
                                                                                                                       "ping:synchronization:user-profile",
                                                                                                                       b => {
                                                                                                                           b.SetupBackgroundServiceServices();

                                                                                                                           b.SetupUserScopeServices(profile);

                                                                                                                           // These four registrations are added after the
                                                                                                                           // shared setup calls. In Autofac the last
                                                                                                                           // registration of a service becomes its default, so
                                                                                                                           // in this scope these types replace any earlier
                                                                                                                           // implementations of the same interfaces. Each is
                                                                                                                           // InstancePerLifetimeScope, so the scope holds one
                                                                                                                           // instance of each.
                                                                                                                           if (!profile.IsInitialized) {
                                                                                                                               b.RegisterType<DirectFetchRemoteChangesPhase>()
                                                                                                                                .AsImplementedInterfaces()
                                                                                                                                .InstancePerLifetimeScope();

                                                                                                                               // The lambda runs when the options are first
                                                                                                                               // resolved in this scope. If the profile is not
                                                                                                                               // initialized at that time, the scope gets
                                                                                                                               // UseOnlyInMemoryOptions. Otherwise it gets the
                                                                                                                               // regular ViewRepositoryOptions.
                                                                                                                               b.Register<IViewRepositoryOptions>(c => {
                                                                                                                                    if (!profile.IsInitialized)
                                                                                                                                        return new UseOnlyInMemoryOptions();

                                                                                                                                    return new ViewRepositoryOptions();
                                                                                                                                })
                                                                                                                                .AsImplementedInterfaces()
                                                                                                                                .InstancePerLifetimeScope();

                                                                                                                               // For uninitialized profiles, a failed remote fetch
                                                                                                                               // produces an immediate error result instead of
                                                                                                                               // whatever handler the shared setup provides.
                                                                                                                               b.RegisterType<InstantFailFetchPhaseOnError>()
                                                                                                                                .AsImplementedInterfaces()
                                                                                                                                .InstancePerLifetimeScope();

                                                                                                                               // For uninitialized profiles, an unavailable remote
                                                                                                                               // event stream server surfaces as an exception
                                                                                                                               // instead of a returned result.
                                                                                                                               b.RegisterType<ThrowWhenRemoteEventStreamIsOffline>()
                                                                                                                                .AsImplementedInterfaces()
                                                                                                                                .InstancePerLifetimeScope();
                                                                                                                           }
                                                                                                                       }
                                                                                                                      ),
                                                                                             profile,
                                                                                             _scope.Resolve<ILoggerFactory>()
                                                                                            );

        /// <summary>
        /// Owns the child lifetime scope and the user logging scope. Callers must dispose it to
        /// release both.
        /// </summary>
        private class SynchronizationScope : ISynchronizationScope {
            private readonly ILifetimeScope _scope;
            private readonly IDisposable    _userLoggingScope;

            public SynchronizationScope(ILifetimeScope scope, UserProfile profile, ILoggerFactory loggerFactory) {
                _scope            = scope;
                // The null-conditional operators let the logging scope open even when no profile
                // is passed.
                _userLoggingScope = loggerFactory
                                   .CreateLogger(typeof(SynchronizationScope))
                                   .BeginUserScope(profile?.UserId, profile?.InstanceId);
            }

            /// <summary>
            /// The logging scope is closed first. Ending the lifetime scope then disposes the
            /// disposable components that the scope created.
            /// </summary>
            public void Dispose() {
                _userLoggingScope?.Dispose();
                _scope.Dispose();
            }

            /// <summary>
            /// Each getter resolves from the child scope, so it picks up the per-profile overrides
            /// registered in Create.
            /// </summary>
            public ISynchronizeState GetStateSynchronizer() => _scope.Resolve<ISynchronizeState>();

            public IBroadcastSynchronizationStatus GetStatusBroadcaster() => _scope.Resolve<IBroadcastSynchronizationStatus>();

            public StateChangesLog GetStateChangesLog() => _scope.Resolve<StateChangesLog>();
        }

        private class InstantFailFetchPhaseOnError : IHandleFailedRemoteEventsFetch {
            private readonly IObserveRemoteEventsStreams<Common.Id<Domain.Users.User>> _observeRemoteEvents;
            private readonly UserProfile                             _profile;

            public InstantFailFetchPhaseOnError(IObserveRemoteEventsStreams<Common.Id<Domain.Users.User>> observeRemoteEvents, UserProfile profile) {
                _observeRemoteEvents = observeRemoteEvents;
                _profile             = profile;
            }

            /// <summary>
            /// Tells the remote events observer that this user's stream changed, then returns Error
            /// with no payload, so the fetch phase does not retry.
            /// </summary>
            public PhaseResult<StreamTypesRemoteChanges> Handle() {
                _observeRemoteEvents.NotifyChanged(_profile.UserId);
                
                return new PhaseResult<StreamTypesRemoteChanges>(PhaseExecutionStatus.Error, null);
            }
        }

        private class ThrowWhenRemoteEventStreamIsOffline : Infrastructure.Remoting.IHandleRemoteEventStreamServerUnavailable {
            /// <summary>
            /// Always throws, so callers get RemoteServerIsOffline and never a dictionary of
            /// events.
            /// </summary>
            public IDictionary<Common.IIdentityEntity, System.Collections.Generic.IEnumerable<IEvent>> Handle() {
                throw new Common.Remoting.RemoteServerIsOffline();
            }
        }
    }
}
