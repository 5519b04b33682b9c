/*
 * Guard helpers that throw when a check fails and return quietly otherwise. The generic forms
 * build the exception of type T by reflection and pass the params array to its constructor, so
 * those arguments must match a constructor of T or Activator throws its own exception instead. The
 * untyped forms at the end always throw ArgumentRequired.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Common;

public static class Assert
{
    public static void False<T>(bool boolValue, params object[] parameters) where T : Exception, IDomainAssertionException
    {
        if (boolValue)
            throw (T) Activator.CreateInstance(typeof(T), parameters)!;
    }

    public static void True<T>(bool boolValue, params object[] parameters) where T : Exception, IDomainAssertionException
    {
        if (!boolValue)
            throw (T) Activator.CreateInstance(typeof(T), parameters)!;
    }

    public static void NotEmpty<T>(string stringValue, params object[] parameters) where T : Exception, IDomainAssertionException
    {
        // A null string fails, and so does one made only of whitespace: "  " trims to length 0.
        if (stringValue == null || stringValue.Trim().Length == 0)
            throw (T) Activator.CreateInstance(typeof(T), parameters)!;
    }

    public static void ArgumentBetween<T>(long value, long minValue, long maxValue, params object[] parameters) where T : Exception, IDomainAssertionException
    {
        // Both bounds are inclusive: with 1 and 10, a value of 10 passes and 11 throws.
        if (value < minValue || value > maxValue)
            throw (T) Activator.CreateInstance(typeof(T), parameters)!;
    }

    public static void ArgumentPositive<T>(long longValue, params object[] parameters) where T : Exception, IDomainAssertionException
    {
        // Zero fails as well as negatives.
        if (longValue <= 0)
            throw (T) Activator.CreateInstance(typeof(T), parameters)!;
    }

    public static void AssertArgumentNotEquals<T>(object object1, object object2, params object[] parameters) where T : Exception, IDomainAssertionException
    {
        // Equals is called on object1, so it must not be null.
        if (object1.Equals(object2))
            throw (T) Activator.CreateInstance(typeof(T), parameters)!;
    }

    public static void ArgumentNotNull<T>(object object1, params object[] parameters) where T : Exception, IDomainAssertionException
    {
        if (object1 == null)
            throw (T) Activator.CreateInstance(typeof(T), parameters)!;
    }

    /// <summary>
    /// Untyped forms: a failed check throws ArgumentRequired naming the argument.
    /// </summary>
    public static void ArgumentNotNull(object? object1, string? argumentName = null)
    {
        // With no argument name, the fixed text "Argument required" is passed to ArgumentRequired
        // in its place.
        if (object1 == null)
            throw new ArgumentRequired(argumentName ?? "Argument required");
    }

    public static void True(bool boolValue, string? argumentName = null)
    {
        if (!boolValue)
            throw new ArgumentRequired(argumentName ?? "Argument required");
    }
}
