namespace TaskManager.Common.Extensions.DynamicExtensions;

public static class DynamicExtension
{
    /// <summary>
    /// Wraps the object so that methods called on the result reach its members of any visibility,
    /// the overload being chosen by the run-time types of the arguments. Null gives null.
    /// </summary>
    public static dynamic AsDynamic(this object instance)
    {
        return instance == null ? null : new PrivateMembersDynamicObject(instance);
    }
}
