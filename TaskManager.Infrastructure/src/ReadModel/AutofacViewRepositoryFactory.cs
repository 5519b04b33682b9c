/*
 * Resolves the IViewRepository<T> registration for a view type known only at runtime. The
 * constructed generic type is cached per view type in a static dictionary that all instances
 * share.
 */
using System;
using System.Collections.Concurrent;
using Autofac;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.ReadModel
{
    public class AutofacViewRepositoryFactory : ICreateViewRepository
    {
        private readonly ILifetimeScope _scope;
        private static readonly ConcurrentDictionary<Type, Type> ViewTypes = new();

        public AutofacViewRepositoryFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public IViewRepository Create(Type type)
        {
            Type? viewType = null;
            // For view type Foo, the service resolved is IViewRepository<Foo>. If two threads miss
            // at once, both build an identical type and TryAdd keeps one, so the result is the
            // same either way.
            if (!ViewTypes.TryGetValue(type, out viewType))
            {
                viewType = typeof(IViewRepository<>).MakeGenericType(type);
                ViewTypes.TryAdd(type, viewType);
            }
            return (IViewRepository)_scope.Resolve(viewType);
        }
    }
}
