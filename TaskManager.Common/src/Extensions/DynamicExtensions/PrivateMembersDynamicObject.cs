/*
 * Lets dynamic callers invoke an object's methods whatever their visibility. TryInvokeMember takes
 * the run-time types of the arguments, finds a matching method by reflection and invokes it on the
 * wrapped instance. Each lookup result is cached in a static dictionary shared by every wrapper,
 * keyed by the object's type, the method name and the argument types, so later calls with the same
 * combination reuse it. FindMethod walks the type and its base types, keeps the applicable methods
 * with IsApplicable and picks among them with IsMoreSpecific.
 */
using System.Collections.Concurrent;
using System.Dynamic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace TaskManager.Common.Extensions.DynamicExtensions;

/// <summary>
/// Dynamic view of an object whose method calls are bound by reflection to public and non-public
/// instance methods declared on its type or any base type.
/// </summary>
public class PrivateMembersDynamicObject : DynamicObject
{
    /// <summary>
    /// DeclaredOnly is needed because FindMethod walks the base types itself; without it, inherited
    /// methods would be met again at each level.
    /// </summary>
    private const BindingFlags InstanceMembers =
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Shared by all instances and threads; it also stores null for a combination with no matching
    /// method, so later misses are not searched again.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type type, string name, string signature), MethodInfo> Methods = new();

    private readonly object _instance;

    public PrivateMembersDynamicObject(object instance)
    {
        _instance = instance;
    }

    /// <summary>
    /// Fails the binding, as for an unknown member, when no method takes the given arguments.
    /// </summary>
    public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
    {
        // A null argument has no type, so it stays null here and later matches any parameter that
        // can hold null.
        var argumentTypes = args.Select(x => x?.GetType()).ToArray();
        // For example, an int argument followed by a null gives int's assembly-qualified name,
        // then ",null".
        var signature = string.Join(",", argumentTypes.Select(x => x?.AssemblyQualifiedName ?? "null"));
        var method = Methods.GetOrAdd(
            (_instance.GetType(), binder.Name, signature),
            key => FindMethod(key.type, key.name, argumentTypes));

        if (method == null)
        {
            result = null;
            return false;
        }

        try
        {
            result = method.Invoke(_instance, args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            // Rethrows the invoked method's own exception with its original stack trace instead of
            // the reflection wrapper; the throw below is never reached.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }

        return true;
    }

    /// <summary>
    /// Takes the most specific applicable method; a method of a derived type wins over an equally
    /// specific one of its base type.
    /// </summary>
    private static MethodInfo FindMethod(Type type, string name, Type[] argumentTypes)
    {
        MethodInfo best = null;

        // Walks from the instance's own type up through each base type, so methods declared on
        // ancestors are found too.
        for (var current = type; current != null; current = current.BaseType)
        {
            foreach (var method in current.GetMethods(InstanceMembers))
            {
                // Open generic methods are skipped because no type arguments are known to close
                // them.
                if (method.Name != name || method.IsGenericMethodDefinition || !IsApplicable(method, argumentTypes))
                {
                    continue;
                }

                // Only a strictly more specific candidate replaces best, so on a tie the one found
                // first stays, and derived types are searched first.
                if (best == null || IsMoreSpecific(method, best))
                {
                    best = method;
                }
            }
        }

        return best;
    }

    private static bool IsApplicable(MethodInfo method, Type[] argumentTypes)
    {
        var parameters = method.GetParameters();
        // Argument count must equal parameter count exactly; optional and params parameters are
        // not expanded.
        if (parameters.Length != argumentTypes.Length)
        {
            return false;
        }

        for (var i = 0; i < parameters.Length; i++)
        {
            var parameterType = parameters[i].ParameterType;
            var argumentType = argumentTypes[i];

            // A null argument fits reference types and Nullable<T>, but not plain value types;
            // otherwise the parameter must accept the argument's type, e.g. a string fits an
            // object parameter but not an int one.
            if (argumentType == null
                ? parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null
                : !parameterType.IsAssignableFrom(argumentType))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The candidate wins only if each parameter is the same as current's or narrower, and at least
    /// one is narrower; e.g. (string) beats (object), but between (string, object) and (object,
    /// string) neither wins.
    /// </summary>
    private static bool IsMoreSpecific(MethodInfo candidate, MethodInfo current)
    {
        var candidateParameters = candidate.GetParameters();
        var currentParameters = current.GetParameters();

        var anyNarrower = false;
        for (var i = 0; i < candidateParameters.Length; i++)
        {
            var candidateType = candidateParameters[i].ParameterType;
            var currentType = currentParameters[i].ParameterType;

            if (candidateType == currentType)
            {
                continue;
            }

            if (!currentType.IsAssignableFrom(candidateType))
            {
                return false;
            }

            anyNarrower = true;
        }

        // Identical parameter lists give false, so the method found first keeps its place.
        return anyNarrower;
    }
}
