/*
 * Tests whether a value equals any one of the given arguments, using Contains.
 */
namespace TaskManager.Common.Extensions.Enum;

public static class EnumExtensions
{
    public static bool In<T>(this T val, params T[] values)
        where T : struct
    {
        return values.Contains(val);
    }
}
