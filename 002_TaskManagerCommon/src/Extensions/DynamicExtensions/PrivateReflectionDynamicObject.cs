using System.Collections.Concurrent;
using System.Dynamic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace TaskManager.Common.Extensions.DynamicExtensions;

/// <summary>
/// Dynamic wrapper that invokes the wrapped object's instance methods, private ones and those of base
/// classes included, choosing the most specific overload for the runtime argument types.
/// </summary>
public class PrivateReflectionDynamicObject : DynamicObject
{
    private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private static readonly ConcurrentDictionary<(Type, string, string), MethodInfo?> Methods = new();

    private readonly object _target;

    public PrivateReflectionDynamicObject(object target)
    {
        _target = target;
    }

    public override bool TryInvokeMember(InvokeMemberBinder binder, object?[]? args, out object? result)
    {
        args ??= [];
        var argTypes = args.Select(a => a?.GetType()).ToArray();
        var key = (_target.GetType(), binder.Name, string.Join(";", argTypes.Select(t => t?.AssemblyQualifiedName)));

        var method = Methods.GetOrAdd(key, _ => FindMethod(_target.GetType(), binder.Name, argTypes));

        if (method == null)
            throw new MissingMethodException(_target.GetType().FullName, binder.Name);

        try
        {
            result = method.Invoke(_target, args);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }

        return true;
    }

    private static MethodInfo? FindMethod(Type type, string name, Type?[] argTypes)
    {
        var candidates = new List<MethodInfo>();

        for (var t = type; t != null; t = t.BaseType)
        {
            candidates.AddRange(t.GetMethods(InstanceMembers)
                .Where(m => m.Name == name && !m.IsGenericMethodDefinition && Accepts(m.GetParameters(), argTypes)));
        }

        // The most specific overload is the one whose parameters all derive from the others'.
        return candidates.FirstOrDefault(m => candidates.All(other => other == m || IsAsSpecific(m, other)));
    }

    private static bool Accepts(ParameterInfo[] parameters, Type?[] argTypes)
    {
        if (parameters.Length != argTypes.Length)
            return false;

        for (var i = 0; i < parameters.Length; i++)
        {
            var parameterType = parameters[i].ParameterType;
            var argType = argTypes[i];

            if (argType == null ? parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null : !parameterType.IsAssignableFrom(argType))
                return false;
        }

        return true;
    }

    private static bool IsAsSpecific(MethodInfo method, MethodInfo other)
    {
        var parameters = method.GetParameters();
        var otherParameters = other.GetParameters();

        for (var i = 0; i < parameters.Length; i++)
        {
            if (!otherParameters[i].ParameterType.IsAssignableFrom(parameters[i].ParameterType))
                return false;
        }

        return true;
    }
}
