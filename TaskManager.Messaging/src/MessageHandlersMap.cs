/*
 * Maps each message type to the concrete handler classes found by reflection. Every non-abstract
 * class implementing IMessageHandler<T> is recorded under each T it handles;
 * PersistableMessagesBus reads these types and resolves them from DI.
 */
namespace TaskManager.Messaging;

using System.Collections.Concurrent;
using System.Reflection;
using Abstractions.Handlers;

internal class MessageHandlersMap
{
    private readonly ConcurrentDictionary<Type, List<Type>> _handlers = new();

    internal void AddHandlersFromAssembly(Assembly assembly)
    {
        // GetTypes throws ReflectionTypeLoadException if any type in the assembly fails to load.
        var interfaceTypes = assembly.GetTypes().Where(x => x.IsClass && x.GetInterfaces().Any(IsMessageHandler));

        foreach (var interfaceType in interfaceTypes)
        {
            if (interfaceType.IsAbstract)
                continue;

            foreach (var handlerInterface in interfaceType.GetInterfaces())
            {
                if (IsMessageHandler(handlerInterface))
                {
                    // A class implementing IMessageHandler<A> and IMessageHandler<B> is listed
                    // under both A and B.
                    var messageType = handlerInterface.GetGenericArguments()[0];

                    _handlers.GetOrAdd(messageType, _ => [])
                        .Add(interfaceType);
                }
            }
        }
    }

    private static bool IsMessageHandler(Type handlerInterface) =>
        handlerInterface.IsGenericType &&
        handlerInterface.GetGenericTypeDefinition() == typeof(IMessageHandler<>);

    /// <summary>
    /// Lookup is by exact type; a type with no handlers yields an empty array rather than null.
    /// </summary>
    public IReadOnlyCollection<Type> GetHandlersTypesByMessageType(Type messageType) =>
        _handlers.TryGetValue(messageType, out var handlers) ? handlers : Array.Empty<Type>();
}
