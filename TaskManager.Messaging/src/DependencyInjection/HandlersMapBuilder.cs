/*
 * Collects assemblies through a fluent chain and, when Build is called, scans each one into a new
 * MessageHandlersMap. Services exposes the same collection the builder was created with.
 */
namespace TaskManager.Messaging.DependencyInjection;

using global::System.Reflection;
using Microsoft.Extensions.DependencyInjection;

public class HandlersMapBuilder
{
    /// <summary>
    /// Assemblies are scanned in insertion order and duplicates are kept, so adding one assembly
    /// twice lists each of its handler types twice under its message type.
    /// </summary>
    private readonly List<Assembly> _assemblies = new();

    public HandlersMapBuilder(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        
        Services = services;
    }

    public IServiceCollection Services { get; }

    public HandlersMapBuilder AddFromAssembly(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        
        _assemblies.Add(assembly);
        
        return this;
    }

    /// <summary>
    /// Each call builds a fresh map from every assembly added so far.
    /// </summary>
    internal MessageHandlersMap Build()
    {
        var map = new MessageHandlersMap();
        
        foreach (var assembly in _assemblies)
        {
            map.AddHandlersFromAssembly(assembly);
        }

        return map;
    }
}
