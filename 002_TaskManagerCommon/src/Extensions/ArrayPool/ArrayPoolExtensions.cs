namespace TaskManager.Common.Extensions.ArrayPool;

public static class ArrayPoolExtensions
{
    /// <summary>
    /// Rents an array of at least newSize, copies the items over and returns the old array to the pool.
    /// </summary>
    public static void Resize<T>(this System.Buffers.ArrayPool<T> pool, ref T[] array, int newSize)
    {
        var newArray = pool.Rent(newSize);

        Array.Copy(array, newArray, Math.Min(array.Length, newSize));
        pool.Return(array);

        array = newArray;
    }
}
