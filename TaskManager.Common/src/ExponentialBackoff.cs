/*
 * Computes a retry delay that doubles with each failed attempt and is capped at a maximum, five
 * minutes by default. Random jitter is added to delays below the cap. The static Calculate methods
 * share one instance that uses the built-in randomizer.
 */
namespace TaskManager.Common;

public class ExponentialBackoff
{
    private readonly IRandomizeBackoffTime _backoffRandomizer;

    protected ExponentialBackoff(IRandomizeBackoffTime backoffRandomizer)
    {
        _backoffRandomizer = backoffRandomizer;
    }

    private class BackoffTimeRandomizer : IRandomizeBackoffTime
    {
        private static readonly Random RandomGenerator = new Random();

        public TimeSpan Randomize(TimeSpan backoffTime)
        {
            var timeInSeconds = backoffTime.TotalSeconds;
            // Adds a whole number of seconds from 0 up to, but not including, ceil(40% of the
            // delay). For 7.5 s the bound is 3, so 0 to 2 s is added.
            var upperBoundRange = (int) Math.Ceiling(timeInSeconds * 0.4);
            timeInSeconds += RandomGenerator.Next(0, upperBoundRange);

            if (timeInSeconds > TimeSpan.MaxValue.TotalSeconds) timeInSeconds = TimeSpan.MaxValue.TotalSeconds;

            return TimeSpan.FromSeconds(timeInSeconds);
        }
    }

    private static readonly ExponentialBackoff Instance = new ExponentialBackoff(new BackoffTimeRandomizer());

    public static TimeSpan Calculate(long failedAttempts)
    {
        return Calculate(failedAttempts, TimeSpan.FromMinutes(5));
    }

    public static TimeSpan Calculate(long failedAttempts, TimeSpan maxDelay)
    {
        return Instance.CalculateBackoffTime(failedAttempts, maxDelay);
    }

    public TimeSpan CalculateBackoffTime(long failedAttempts, TimeSpan maxDelay)
    {
        // The delay in seconds is 0.5*(2^n - 1): 1 attempt gives 0.5, and 4 attempts give 7.5. A
        // value over the cap returns maxDelay exactly, with no jitter.
        var timeInSeconds = 0.5 * (Math.Pow(2, failedAttempts) - 1);

        if (timeInSeconds > maxDelay.TotalSeconds) return maxDelay;

        if (timeInSeconds > TimeSpan.MaxValue.TotalSeconds) timeInSeconds = TimeSpan.MaxValue.TotalSeconds;

        return _backoffRandomizer.Randomize(TimeSpan.FromSeconds(timeInSeconds));
    }
}
