namespace TaskManager.Common.Extensions.ArrayPool;

public static class ArrayPoolExtensions
{
    /// <summary>
    /// Rents an array of at least newSize from the pool, copies the items of the current buffer
    /// into it and returns the old buffer to the pool. A null buffer is only replaced.
    /// </summary>
    public static void Resize<T>(this System.Buffers.ArrayPool<T> pool, ref T[] buffer, int newSize)
    {
        var resized = pool.Rent(newSize);

        if (buffer != null)
        {
            Array.Copy(buffer, resized, Math.Min(buffer.Length, resized.Length));
            pool.Return(buffer);
        }

        buffer = resized;
    }
}
