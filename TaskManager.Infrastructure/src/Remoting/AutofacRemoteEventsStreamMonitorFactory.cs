/*
 * Creates per-user remote events stream monitors by resolving them from an Autofac lifetime scope.
 */
using Autofac;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Remoting
{
    public class AutofacRemoteEventsStreamMonitorFactory : ICreateRemoteEventsStreamMonitor
    {
        private readonly ILifetimeScope _parentScope;

        public AutofacRemoteEventsStreamMonitorFactory(ILifetimeScope parentScope) => _parentScope = parentScope;

        /// <summary>
        /// TypedParameter supplies userId to the monitor's constructor parameter of type
        /// Id&lt;User&gt;, while the scope resolves every other dependency.
        /// </summary>
        public RemoteEventsStreamMonitor Create(Id<User> userId) => _parentScope.Resolve<RemoteEventsStreamMonitor>(TypedParameter.From(userId));
    }
}
