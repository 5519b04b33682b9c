namespace TaskManager.Common.Extensions.DynamicExtensions;

public static class DynamicObjectExtensions
{
    /// <summary>
    /// Wraps the object so that dynamic calls reach its methods of any accessibility, the overload
    /// chosen by the runtime types of the arguments. Null gives null.
    /// </summary>
    public static dynamic? AsDynamic(this object? target)
    {
        return target is null ? null : new PrivateReflectionDynamicObject(target);
    }
}
