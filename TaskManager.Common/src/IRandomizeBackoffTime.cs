namespace TaskManager.Common;

public interface IRandomizeBackoffTime
{
    /// <summary>
    /// Takes a backoff duration and returns the randomized duration to wait.
    /// </summary>
    TimeSpan Randomize(TimeSpan backoffTime);
}
