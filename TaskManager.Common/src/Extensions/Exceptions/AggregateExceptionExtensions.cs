/*
 * Unwraps an AggregateException, after flattening nested aggregates, down to its one inner
 * exception when exactly one exists.
 */
namespace TaskManager.Common.Extensions.Exceptions;

public static class AggregateExceptionExtensions
{
    public static Exception UnpackAggregateException(this Exception exception)
    {
        if (exception is AggregateException aggEx)
        {
            var flattenAggEx = aggEx.Flatten();
            // With zero inner exceptions or several, the original exception is returned unchanged.
            if (flattenAggEx.InnerExceptions.Count() == 1)
            {
                return flattenAggEx.InnerExceptions.First();
            }
        }

        return exception;
    }
}
