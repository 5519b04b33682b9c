/*
 * Creates query scopes as child Autofac lifetime scopes of the injected parent scope. Each Create
 * call begins a new child; Resolve goes to that child, and Dispose ends it, releasing what it
 * created.
 */
using System;
using Autofac;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.ReadModel
{
    public class AutofacQueryScopeFactory : ICreateQueryScope
    {
        private readonly ILifetimeScope _parentScope;

        public AutofacQueryScopeFactory(ILifetimeScope parentScope)
        {
            _parentScope = parentScope;
        }

        public IQueryScope Create() => new AutofacQueryScope(_parentScope);

        private class AutofacQueryScope : IQueryScope
        {
            private readonly ILifetimeScope _scope;

            public AutofacQueryScope(ILifetimeScope scope)
            {
                // The child scope begins in the constructor, so the caller of Create owns it from
                // then on and must dispose the returned scope.
                _scope = scope.BeginLifetimeScope();
            }

            public void Dispose() => _scope.Dispose();

            public object Resolve(Type serviceType) => _scope.Resolve(serviceType);
        }
    }
}
