/*
 * Tests whether a type is, derives from or implements some closed form of an open generic type,
 * walking base types and interfaces recursively. For example, typeof(IEnumerable<>) against
 * List<int> closes to IEnumerable<int> and succeeds.
 */
namespace TaskManager.Common.Types;

public static class TypeExtensions
{
    public static bool IsOpenGenericAssignableFrom(this Type openGenericType, Type typeToCheck)
    {
        // A null type ends the walk once it passes object, whose BaseType is null.
        if (!openGenericType.IsGenericType || typeToCheck == null)
        {
            return false;
        }

        if (!typeToCheck.IsGenericType)
        {
            return IsOpenGenericAssignableFrom(openGenericType, typeToCheck.BaseType)
                   || typeToCheck.GetInterfaces().Any(i => IsOpenGenericAssignableFrom(openGenericType, i));
        }

        var genericArgumentsToCheck = typeToCheck.GetGenericArguments();
        if (genericArgumentsToCheck.Length != openGenericType.GetGenericArguments().Length)
        {
            return IsOpenGenericAssignableFrom(openGenericType, typeToCheck.BaseType)
                   || typeToCheck.GetInterfaces().Any(i => IsOpenGenericAssignableFrom(openGenericType, i));
        }

        try
        {
            // Closes the open type with the candidate's own arguments. If they break its
            // constraints, MakeGenericType throws and the answer is false.
            return openGenericType.MakeGenericType(genericArgumentsToCheck).IsAssignableFrom(typeToCheck);
        }
        catch
        {
            return false;
        }
    }
}
